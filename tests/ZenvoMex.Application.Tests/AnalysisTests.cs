/*
 * Runs the application services from TheApplication for two analysis cases. The first sends ignore
 * and stop-ignoring commands through the dispatcher and reads the suppression store to see what
 * each context holds. The second feeds the rightsizing rule a hand-built cluster inspection with
 * usage history and checks which findings it raises for a container whose settings don't match its
 * usage.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvoMex.Application.Analysis;
using ZenvoMex.Application.Recommendations;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Domain.Recommendations;

namespace ZenvoMex.Application.Tests;

public sealed class AnalysisTests
{
    [Fact]
    public async Task Findings_and_rules_are_ignored_per_context_until_ignoring_stops()
    {
        await using var app = new TheApplication();
        var store = app.Services.GetRequiredService<IAnalysisSuppressionsStore>();

        // One finding is ignored for a single resource, while the whole mutable-tag rule is
        // ignored for dev.
        await app.Dispatcher.SendAsync(new IgnoreFinding { Context = "dev", Rule = "pod-crash-loop", Kind = "Pod", Namespace = "web", Name = "a" });
        await app.Dispatcher.SendAsync(new IgnoreRule { Context = "dev", Rule = "image-mutable-tag" });
        var ignored = (await store.ReadAsync("dev", CancellationToken.None)).All;
        // The store returns both kinds of suppression, so the rules are sorted before comparing.
        Assert.Equal(["image-mutable-tag", "pod-crash-loop"], ignored.Select(each => each.Rule).Order());
        Assert.Equal("a", ignored.Single(each => each.Rule == "pod-crash-loop").Resource!.Name);
        // Suppressions are kept per context; prod has none.
        Assert.Empty((await store.ReadAsync("prod", CancellationToken.None)).All);

        // The suppression is matched by rule and resource. Removing the crash-loop one leaves the
        // rule-wide one.
        await app.Dispatcher.SendAsync(new StopIgnoring { Context = "dev", Suppression = new FindingSuppressionView { Rule = "pod-crash-loop", Kind = "Pod", Namespace = "web", Name = "a", At = DateTimeOffset.UnixEpoch } });
        Assert.Equal("image-mutable-tag", Assert.Single((await store.ReadAsync("dev", CancellationToken.None)).All).Rule);
    }

    [Fact]
    public async Task A_recommendation_that_is_ready_becomes_a_finding_for_each_thing_it_would_change()
    {
        await using var app = new TheApplication();
        var rule = app.Services.GetServices<IAnalysisRule>().OfType<RightsizingRule>().Single();
        var now = new DateTimeOffset(2026, 1, 10, 0, 0, 0, TimeSpan.Zero);
        // One mebibyte, 1024 × 1024 bytes, used to build the memory amounts.
        const long Mi = 1024 * 1024;
        // A hundred hourly points going back from now. CPU average and maximum are both index
        // millicores, 1 to 100. Memory sits at 100 Mi except for a single 300 Mi peak at index 50.
        var points = Enumerable.Range(1, 100).Select(index => new UsagePoint
        {
            At = now.AddHours(-index), AverageCpu = Cpu.FromMillicores(index), MaxCpu = Cpu.FromMillicores(index),
            AverageMemory = Memory.FromBytes(100 * Mi), MaxMemory = Memory.FromBytes(index == 50 ? 300 * Mi : 100 * Mi),
        }).ToList();
        var workload = new WorkloadInspection
        {
            Kind = "Deployment", Namespace = "web", Name = "app", CreatedAt = now.AddDays(-9), Desired = 2, Ready = 2,
            Template = new() { Containers = [new() { Name = "c", Resources = new() { CpuRequest = Cpu.FromMillicores(1000), MemoryRequest = Memory.FromBytes(352 * Mi), MemoryLimit = Memory.FromBytes(256 * Mi) } }] },
        };
        var inspection = new ClusterInspection
        {
            // The second has too little history to be recommended for.
            Workloads = [workload, workload with { Name = "fresh" }],
            Histories = [new() { Workload = RightsizingPolicy.ReferenceOf(workload), Container = "c", Since = now.AddDays(-9), Points = points }],
        };

        var findings = rule.Evaluate(inspection, now).ToList();

        // Two findings in this order: requests above usage, then the memory limit below the 300 Mi
        // peak.
        Assert.Equal([FindingRules.RequestsAboveUsage, FindingRules.MemoryLimitBelowPeak], findings.Select(finding => finding.Rule));
        // The requests finding names the CPU resource, the app workload and container c.
        Assert.Equal((RightsizingRule.Cpu, "app", "c"), (findings[0].Detail, findings[0].Resource.Name, findings[0].Container));
    }
}
