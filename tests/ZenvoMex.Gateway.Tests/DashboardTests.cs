/*
 * Creates a dashboard, adds two charts, lists the dashboards back and then runs each chart's query
 * over an hour. The first chart is expected to yield one series per pod, named by the label its
 * legend names. The second chart's query is one the metrics source refuses, and that refusal is
 * expected as an error on the chart, not as a failed request.
 */
using ZenvoMex.Application.Dashboards;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Contracts.Metrics;

namespace ZenvoMex.Gateway.Tests;

/// <summary>A dashboard made through the program, its charts read from the cluster's Prometheus.</summary>
[Collection(nameof(TheCluster))]
public sealed class DashboardTests
{
    private const string Context = TheCluster.Context;

    [Fact]
    public async Task ADashboardsChartsAreReadThroughPrometheusAndAQueryItRefusesShowsItsErrorOnItsChart()
    {
        await using var program = await TheProgram.ConnectedAsync();
        var created = await program.Dispatcher.SendAsync(new CreateDashboard { Name = "Shop" });
        var id = created.Dashboard!.Id;
        var byPod = new DashboardChartDraft { Title = "CPU by pod", Query = "sum by (pod) (rate(container_cpu_usage_seconds_total{namespace=\"shop\"}[5m]))", Legend = "pod", Format = DashboardChartFormatKind.Cores };
        Assert.Null((await program.Dispatcher.SendAsync(new AddDashboardChart { Dashboard = id, Chart = byPod })).Refusal);
        // The second chart reuses the first and changes the title, the query and the legend, which
        // is left empty; the format stays Cores.
        Assert.Null((await program.Dispatcher.SendAsync(new AddDashboardChart { Dashboard = id, Chart = byPod with { Title = "Up", Query = "up", Legend = "" } })).Refusal);

        // Assert.Single also proves the program starts with no dashboards, so only the one just
        // created is listed.
        var dashboard = Assert.Single(await program.Dispatcher.QueryAsync(new ListDashboards()));
        Assert.Equal("Shop", dashboard.Name);
        Assert.Equal(["CPU by pod", "Up"], dashboard.Charts.Select(chart => chart.Title));
        var read = new List<DashboardChartReadView>();
        foreach (var chart in dashboard.Charts)
            read.Add(await program.Dispatcher.QueryAsync(new QueryDashboardChart { Context = Context, Query = chart.Query, Legend = chart.Legend, Window = UsageWindow.OneHour }));

        // Named by the label the legend names, one series a pod, over the hour at half-minute steps.
        Assert.Contains("web-6d8f7c9b5-x2k9p", read[0].Series.Select(series => series.Name));
        // An hour at 30-second steps is at most 3600 / 30 + 1 = 121 points; any count from 100 to
        // 121 passes.
        Assert.All(read[0].Series, series => Assert.InRange(series.Points.Count, 100, 121));
        // Unanswered is false and there are no series: the source did answer, and its refusal of
        // the query is carried in Error.
        Assert.Equal((false, 0), (read[1].Unanswered, read[1].Series.Count));
        Assert.Contains("unsupported query \"up\"", read[1].Error);
    }
}
