/*
 * Tests UsageHistory, which records snapshots into a cluster series and a series per workload
 * container. It refuses a point that is not later than the last, and once raw samples age out it
 * rolls them into buckets holding an average, a maximum and a sample count.
 */
using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Domain.Tests;

public sealed class UsageHistoryTests
{
    static readonly DateTimeOffset Noon = new(2026, 1, 1, 12, 0, 0, TimeSpan.Zero);
    static readonly WorkloadReference Web = new() { Kind = "Deployment", Namespace = "web", Name = "app" };

    static NodeUsage Node(string name, long cpu) => new()
    {
        Name = name, Cpu = Cpu.FromMillicores(cpu), Memory = Memory.FromBytes(cpu), AllocatableCpu = Cpu.Zero,
        AllocatableMemory = Memory.Zero, AllocatablePods = 0, Pods = 0, RequestedCpu = Cpu.Zero, RequestedMemory = Memory.Zero,
    };

    static ContainerUsage Pod(string pod, long cpu) => new()
    {
        Namespace = "web", Pod = pod, Container = "c", Workload = Web, Cpu = Cpu.FromMillicores(cpu), Memory = Memory.FromBytes(cpu),
    };

    /// <summary>
    /// With no containers the snapshot also has no nodes; such a snapshot only moves time forward.
    /// </summary>
    static UsageSnapshot At(DateTimeOffset at, params ContainerUsage[] containers) => new()
    {
        At = at, Nodes = containers.Length == 0 ? [] : [Node("n1", 100), Node("n2", 200)], Containers = containers, Resources = new Dictionary<(string, string, string), ContainerResources>(),
    };

    [Fact]
    public void Records_series_refuses_late_points_and_rolls_old_samples_into_buckets()
    {
        var history = new UsageHistory();
        var container = UsageSeriesKey.Container(Web, "c");
        // Pods a and b run the same workload container, so their usage lands in one container
        // series.
        history.Record(At(Noon, Pod("a", 100), Pod("b", 301)));
        history.Record(At(Noon.AddSeconds(30), Pod("a", 100), Pod("b", 100)));

        // The cluster series sums node usage: 100m plus 200m.
        Assert.Equal(300, history.PointsOf(UsageSeriesKey.Cluster, UsageWindow.OneHour, Noon.AddMinutes(1))[0].AverageCpu.Millicores);
        var first = history.PointsOf(container, UsageWindow.OneHour, Noon.AddMinutes(1))[0];
        // Pods a and b give an average of (100 + 301) / 2 = 200.5, shown as 201, and a maximum of
        // 301.
        Assert.Equal((201, 301), (first.AverageCpu.Millicores, first.MaxCpu.Millicores));
        // The same point again is not later than the last one, so it is refused.
        Assert.False(history.Add(container, first));
        // Two snapshots times two series, the cluster and the container, make four samples.
        Assert.Equal(4, history.SamplesSince(0)!.Count);

        // A snapshot two hours later ages the raw samples out.
        history.Record(At(Noon.AddHours(2)));

        // Samples from revision 0 are no longer held, so null comes back.
        Assert.Null(history.SamplesSince(0));
        var bucket = Assert.Single(history.PointsOf(container, UsageWindow.OneDay, Noon.AddHours(2)));
        // Both noon points fall into one bucket starting at Noon with 2 samples, keeping the 301
        // peak.
        Assert.Equal((Noon, 151, 301, 2), (bucket.At, bucket.AverageCpu.Millicores, bucket.MaxCpu.Millicores, bucket.Samples));
        Assert.Equal(new UsageCoverage { Since = Noon, Until = Noon }, history.CoverageOf(container));
    }
}
