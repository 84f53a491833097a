/*
 * Reads current usage for the nodes and for the pods in namespace shop, each pod measured against
 * the CPU it requests, then the last hour's history from Prometheus. The values are checked
 * against ranges rather than exact figures.
 */
using ZenvoMex.Application.Metrics;
using ZenvoMex.Contracts.Metrics;

namespace ZenvoMex.Gateway.Tests;

/// <summary>Usage read from metrics-server now, and its history from the cluster's Prometheus.</summary>
[Collection(nameof(TheCluster))]
public sealed class MetricsTests
{
    private const string Context = TheCluster.Context;

    [Fact]
    public async Task NodeAndPodUsageIsReadAndMeasuredAgainstWhatThePodsRequest()
    {
        await using var program = await TheProgram.ConnectedAsync();
        var usage = await program.Dispatcher.QueryAsync(new ReadResourceUsage { Context = Context, Namespace = "shop" });

        Assert.Equal(UsageAvailabilityKind.Available, usage.Availability);
        Assert.Equal(["node-a", "node-b"], usage.Nodes.Select(node => node.Name).Order());
        // Each node's CPU must lie between 1 millicore and what it can allocate; a missing value
        // counts as 0 and so fails.
        Assert.All(usage.Nodes, node => Assert.InRange(node.CpuMillicores ?? 0, 1, node.AllocatableCpuMillicores));
        var web = usage.Pods.Single(pod => pod.Name == "web-6d8f7c9b5-x2k9p");
        // The pod is traced to its owning Deployment web, and its CPU request is 100 millicores.
        Assert.Equal(("Deployment", "web", 100L), (web.WorkloadKind, web.WorkloadName, web.CpuRequestMillicores));
        // A missing ratio counts as 0 and fails the range of 0.15 to 0.95.
        Assert.InRange(web.CpuOfRequest ?? 0, 0.15, 0.95);
        // Asking for namespace shop leaves out every pod of any other namespace.
        Assert.DoesNotContain(usage.Pods, pod => pod.Namespace != "shop");
    }

    [Fact]
    public async Task TheHistoryOfAnHourComesFromPrometheusAtHalfMinuteSteps()
    {
        await using var program = await TheProgram.ConnectedAsync();
        var history = await program.Dispatcher.QueryAsync(new GetUsageHistory { Context = Context, Window = UsageWindow.OneHour });

        Assert.Equal(UsageSourceKind.Prometheus, history.Source);
        Assert.Equal(TimeSpan.FromSeconds(30), history.Resolution);
        var points = Assert.Single(history.Series).Points;
        // An hour at 30-second steps is 120 steps, so at most 121 points counting both ends; 100
        // to 121 passes.
        Assert.InRange(points.Count, 100, 121);
        Assert.All(points, point => Assert.True(point.AverageCpuMillicores > 0 && point.AverageMemoryBytes > 0));
        // The first two points are one resolution step apart, matching the 30 seconds reported
        // above.
        Assert.Equal(TimeSpan.FromSeconds(30), points[1].At - points[0].At);
    }
}
