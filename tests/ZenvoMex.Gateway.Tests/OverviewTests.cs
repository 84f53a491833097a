/*
 * Checks the cluster overview's counts and capacity, the choice of the metrics source that usage
 * history comes from, a workload's per-container metrics with a history keyed by each container's
 * SeriesKey, and a recommendation written into a manifest, previewed and force-applied. The source
 * test changes the choice in order, automatic first, then sampled, then a named Prometheus,
 * reading the history after each change, so every history shows the source chosen last. The
 * recommendation test changes the prometheus deployment's CPU request on the shared cluster.
 */
using ZenvoMex.Application.Metrics;
using ZenvoMex.Application.Recommendations;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Metrics;
using WorkloadReference = ZenvoMex.Domain.Metrics.WorkloadReference;

namespace ZenvoMex.Gateway.Tests;

/// <summary>The overview, where usage history comes from, a workload's metrics and applying a recommendation.</summary>
[Collection(nameof(TheCluster))]
public sealed class OverviewTests
{
    private const string Context = TheCluster.Context;

    [Fact]
    public async Task TheOverviewCountsTheNodesAndPodsAndMeasuresTheCapacityTheyRequestAndUse()
    {
        await using var program = await TheProgram.ConnectedAsync();
        var overview = await program.Dispatcher.QueryAsync(new GetClusterOverview { Context = Context });
        var pods = (await program.Dispatcher.QueryAsync(new ListResources { Context = Context, Kind = "Pods" })).Items;

        // The L on 1024L makes the memory product a long: 2 * 7531624 = 15063248 fits in an int,
        // but times 1024 it is 15424765952, which would overflow an int.
        Assert.Equal((2, 2, 7600L, 2 * 7531624 * 1024L), (overview.Nodes.Total, overview.Nodes.Ready, overview.Cpu.Allocatable, overview.Memory.Allocatable));
        var counted = overview.Pods;
        // The overview counts the same pods as listing every pod of the context.
        Assert.Equal(pods.Count, counted.Total);
        // Running, pending, failed and succeeded together cover every pod, so their sum equals the
        // total.
        Assert.Equal(counted.Total, counted.Running + counted.Pending + counted.Failed + counted.Succeeded);
        // The crash-looping api pod fails; every running pod requests 100m and the ended ones count for nothing.
        Assert.True(counted.Failed >= 1 && counted.Restarts >= 7);
        // For example, with 5 running pods 500 millicores are requested; only running pods add to
        // the sum.
        Assert.Equal(100L * counted.Running, overview.Cpu.Requested);
        // The used CPU equals the sum over the overview's own node list, so the two figures cannot
        // drift apart.
        Assert.Equal(overview.Cpu.Used, overview.NodeList.Sum(node => node.CpuMillicores));
        Assert.True(overview.Cpu.Used > 0);
    }

    [Fact]
    public async Task ThePrometheusFoundBehindTheServiceProxyGivesTheHistoryUntilSampledUsageIsChosen()
    {
        await using var program = await TheProgram.ConnectedAsync();
        var sources = await program.Dispatcher.QueryAsync(new GetMetricsSources { Context = Context });
        Assert.Equal(MetricsSourceKind.Automatic, sources.Chosen.Kind);
        // The automatic source is the service monitoring/prometheus on the port named web.
        Assert.Equal(("monitoring/prometheus", "web"), (sources.Automatic?.Name, sources.Automatic?.Port));
        // A fresh search finds the same Prometheus instances that the sources already reported.
        Assert.Equal(sources.Found, (await program.Dispatcher.SendAsync(new SearchPrometheus { Context = Context })).Found);

        // Choosing Sampled replaces the automatic choice, and the next history is read from
        // sampled usage.
        var sampled = await program.Dispatcher.SendAsync(new ChooseMetricsSource { Context = Context, Source = new MetricsSourceView { Kind = MetricsSourceKind.Sampled } });
        Assert.Equal(MetricsSourceKind.Sampled, sampled.Chosen.Kind);
        Assert.Equal(UsageSourceKind.Sampled, (await HistoryAsync()).Source);

        // Choosing the found Prometheus by name switches the history back to Prometheus.
        await program.Dispatcher.SendAsync(new ChooseMetricsSource { Context = Context, Source = new MetricsSourceView { Kind = MetricsSourceKind.Prometheus, Prometheus = sources.Automatic } });
        Assert.Equal(UsageSourceKind.Prometheus, (await HistoryAsync()).Source);

        // Reads the hour's history with whichever source is chosen when it is called.
        Task<UsageHistoryView> HistoryAsync() => program.Dispatcher.QueryAsync(new GetUsageHistory { Context = Context, Window = UsageWindow.OneHour });
    }

    [Fact]
    public async Task AWorkloadsMetricsShowEachContainerAgainstItsRequestWithItsOwnHistory()
    {
        await using var program = await TheProgram.ConnectedAsync();
        var metrics = await program.Dispatcher.QueryAsync(new GetWorkloadMetrics { Context = Context, Workload = new WorkloadReference { Kind = "Deployment", Namespace = "shop", Name = "web" } });
        var web = Assert.Single(metrics.Containers);
        // 128L << 20 is 128 MiB, that is 134217728 bytes of requested memory; the CPU request is
        // 100 millicores.
        Assert.Equal(("web", 100L, 128L << 20), (web.Name, web.CpuRequestMillicores, web.MemoryRequestBytes));
        // The average CPU must lie between 1 millicore and the 100 millicore request; a missing
        // value counts as 0 and fails.
        Assert.InRange(web.AverageCpuMillicores ?? 0, 1, 100);

        // Naming only the container's SeriesKey narrows the history to that one series.
        var history = await program.Dispatcher.QueryAsync(new GetUsageHistory { Context = Context, Series = [web.SeriesKey], Window = UsageWindow.OneHour });
        var series = Assert.Single(history.Series);
        Assert.Equal((web.SeriesKey, UsageSourceKind.Prometheus), (series.Key, history.Source));
        Assert.All(series.Points, point => Assert.True(point.AverageCpuMillicores > 0 && point.AverageMemoryBytes > 0));
    }

    [Fact]
    public async Task ARecommendationIsWrittenIntoItsWorkloadPreviewedAndApplied()
    {
        await using var program = await TheProgram.ConnectedAsync();
        var recommendations = await program.Dispatcher.QueryAsync(new GetRecommendations { Context = Context, Namespace = "monitoring" });
        var prometheus = Assert.Single(recommendations.Recommendations, each => each.Name == "prometheus");
        // The current request is 100 millicores and the recommendation raises it to 110.
        Assert.Equal((100L, 110L), (prometheus.Current.CpuRequestMillicores, prometheus.Recommended?.CpuRequestMillicores));

        var workload = new WorkloadReference { Kind = prometheus.Kind, Namespace = prometheus.Namespace, Name = prometheus.Name };
        // The recommendation row itself is passed as the container to change, and the manifest
        // comes back with its request set to 110m.
        var rightsized = await program.Dispatcher.QueryAsync(new GetRightsizedManifest { Context = Context, Workload = workload, Containers = [prometheus] });
        Assert.Null(rightsized.Refusal);
        // Current and Result are the manifest before and after the change, so the old and new
        // requests can be read from them.
        var preview = await program.Dispatcher.QueryAsync(new PreviewResourceApplication { Context = Context, Resource = rightsized.Resource, Yaml = rightsized.Yaml! });
        Assert.Null(preview.Refusal);
        Assert.Contains("cpu: 100m", preview.Current);
        Assert.Contains("cpu: 110m", preview.Result);

        // The requests were last set by kubectl, so the preview tells they are taken over and the apply is forced, as the window does.
        Assert.Contains(preview.Taken, taken => taken.Field.EndsWith("requests.cpu") && taken.Manager == "kubectl-client-side-apply");
        // The forced apply carries the version the preview read.
        var applied = await program.Dispatcher.SendAsync(new ForceApplyResourceManifest { Context = Context, Resource = rightsized.Resource, Yaml = rightsized.Yaml!, Version = preview.Version });
        Assert.Null(applied.Refusal);
        var manifest = await program.Dispatcher.QueryAsync(new GetResourceManifest { Context = Context, Kind = "Deployments", Namespace = "monitoring", Name = "prometheus" });
        // Reading the deployment back shows the new request stored on the cluster.
        Assert.Contains("cpu: 110m", manifest.Yaml);
    }
}
