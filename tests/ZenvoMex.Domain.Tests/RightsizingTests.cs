/*
 * Tests RightsizingPolicy.RecommendationsOf on a workload with 100 hourly samples. CPU comes from
 * the p95 with a margin and memory from the peak with a margin, and only workloads whose history
 * covers enough time are recommended.
 */
using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Domain.Recommendations;

namespace ZenvoMex.Domain.Tests;

public sealed class RightsizingTests
{
    static readonly DateTimeOffset Now = new(2026, 1, 10, 0, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// One mebibyte in bytes.
    /// </summary>
    const long Mi = 1024 * 1024;

    [Fact]
    public void Recommends_p95_cpu_and_peak_memory_with_margins_once_a_day_is_covered()
    {
        // 100 hourly points of 1m..100m: the nearest-rank p95 is 95m, times 1.15 rounded up to 10m is 110m.
        var points = Enumerable.Range(1, 100).Select(index => new UsagePoint
        {
            At = Now.AddHours(-index), AverageCpu = Cpu.FromMillicores(index), MaxCpu = Cpu.FromMillicores(index),
            AverageMemory = Memory.FromBytes(100 * Mi), MaxMemory = Memory.FromBytes(index == 50 ? 300 * Mi : 100 * Mi),
        }).ToList();
        // The 1000m CPU request is far above use, and the 256Mi memory limit is below the 300Mi
        // peak.
        var workload = new WorkloadInspection
        {
            Kind = "Deployment", Namespace = "web", Name = "app", CreatedAt = Now.AddDays(-9), Desired = 2, Ready = 2,
            Template = new() { Containers = [new() { Name = "c", Resources = new() { CpuRequest = Cpu.FromMillicores(1000), MemoryRequest = Memory.FromBytes(352 * Mi), MemoryLimit = Memory.FromBytes(256 * Mi) } }] },
        };
        // The "fresh" copy has no history, and the kube-system copy is in a system namespace; the
        // one history is keyed to the original workload.
        var inspection = new ClusterInspection
        {
            Workloads = [workload, workload with { Name = "fresh" }, workload with { Namespace = "kube-system" }],
            Histories = [new() { Workload = RightsizingPolicy.ReferenceOf(workload), Container = "c", Since = Now.AddDays(-9), Points = points }],
        };

        var all = RightsizingPolicy.RecommendationsOf(inspection, Now);

        // Only two results come back: the kube-system copy gives none, and "fresh" lacks history.
        Assert.Equal([RecommendationOutcome.Recommended, RecommendationOutcome.InsufficientHistory], all.Select(each => each.Outcome));
        var one = all[0];
        Assert.Equal((110, 352 * Mi, 400 * Mi), (one.CpuRequest!.Value.Millicores, one.MemoryRequest!.Value.Bytes, one.MemoryLimit!.Value.Bytes));
        // The current 1000m CPU request is above 110m, and the 256Mi limit is below the
        // recommended limit, which is reported as a risk.
        Assert.True(one.CpuRequestAbove && !one.MemoryRequestAbove && one.MemoryLimitBelow && one.Risk);
        // (1000m - 110m) times 2 replicas is 1780m.
        Assert.Equal(1780, one.CpuSlack.Millicores);
    }
}
