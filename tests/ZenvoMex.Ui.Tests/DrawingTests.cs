/*
 * Sends Lay* queries through the test context's Dispatcher and checks the drawing models they
 * return. These cover the cluster overview charts, the per-container workload metrics, the
 * topology graph, the timeline lanes and rows, the grouped findings tree and a dashboard chart.
 * Each case builds its input from the shared helpers, which place points and entries a given
 * number of minutes before the fixed end instant To, so expected windows and orders can be read
 * off directly. One case also renders ClusterOverview against a mocked script module to check the
 * element it passes to the script.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Jalronor.Sdk.Ui.Components.Graphs;
using Jalronor.Sdk.Ui.Components.Tables;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Recommendations;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Contracts.Timeline;
using ZenvoMex.Contracts.Topology;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Ui.Components.Analysis;
using ZenvoMex.Ui.Components.Dashboards;
using ZenvoMex.Ui.Components.Metrics;
using ZenvoMex.Ui.Components.Timeline;
using ZenvoMex.Ui.Components.Topology;
using UsageWindow = ZenvoMex.Contracts.Metrics.UsageWindow;

namespace ZenvoMex.Ui.Tests;

/// <summary>What the views draw, as their Lay* handlers compute it through the dispatcher.</summary>
public sealed class DrawingTests : UiContext
{
    /// <summary>
    /// Every window in these cases ends here, so a one-hour window starts at To minus one hour, as
    /// the overview case asserts.
    /// </summary>
    private static readonly DateTimeOffset To = new(2026, 1, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Builds a usage point minutesAgo before To. Memory is fixed at 1 and 2 because only the CPU
    /// values are asserted.
    /// </summary>
    private static UsagePointView Point(int minutesAgo, long cpu, long peak) => new() { At = To.AddMinutes(-minutesAgo), AverageCpuMillicores = cpu, MaxCpuMillicores = peak, AverageMemoryBytes = 1, MaxMemoryBytes = 2 };

    /// <summary>
    /// Builds an entry on a Pod in namespace "ns", so its resource key in the timeline lanes reads
    /// Pod/ns/&lt;name&gt;, for example Pod/ns/a.
    /// </summary>
    private static TimelineEntryView Entry(string key, TimelineEntryKind kind, TimelineSeverity severity, int minutesAgo, string name = "web-1", string? container = null, string reason = "Reason", DateTimeOffset? end = null, bool open = false) =>
        new() { Key = key, Kind = kind, Severity = severity, Start = To.AddMinutes(-minutesAgo), End = end, IsOpen = open, Container = container, Reason = reason, Message = "", Count = 1, Resource = new() { Kind = "Pod", Namespace = "ns", Name = name } };

    /// <summary>
    /// Requested 500 and allocatable 2000 millicores become the two CPU guide values in the
    /// overview case.
    /// </summary>
    private static ClusterCapacityView Capacity => new() { Requested = 500, Allocatable = 2000 };

    [Fact]
    public async Task The_overview_charts_the_cluster_series_against_its_guides_and_marks_its_events()
    {
        // The Cluster series has points 30 and 90 minutes back with averages 300 and 1; both
        // values come through in that order, as the [300, 1] assertion shows. The Node/a series is
        // present but is not among the values asserted for the CPU chart.
        var history = new UsageHistoryView { Context = "c", Window = UsageWindow.OneHour, Resolution = TimeSpan.FromMinutes(1), Series = [new() { Key = "Node/a", Points = [Point(5, 9, 9)] }, new() { Key = "Cluster", Points = [Point(30, 300, 900), Point(90, 1, 1)] }] };
        var overview = new ClusterOverviewView { Availability = UsageAvailabilityKind.Available, Nodes = new() { Total = 1, Ready = 1, NotReady = 0, Unschedulable = 0 }, Pods = new() { Total = 0, Running = 0, Pending = 0, Failed = 0, Succeeded = 0, Restarts = 0 }, Cpu = Capacity, Memory = Capacity };
        var timeline = new TimelineView { Entries = [Entry("down", TimelineEntryKind.Event, TimelineSeverity.Error, 10, open: true), Entry("pressure", TimelineEntryKind.Event, TimelineSeverity.Warning, 20, end: To.AddMinutes(-15)), Entry("rollout", TimelineEntryKind.RolloutStarted, TimelineSeverity.Normal, 25)] };
        // Hidden names series by their ids; "cpu-peak" hides the peak series, which is why the
        // second CPU series reports Hidden.
        LayClusterOverview Lay(ClusterOverviewView shown, bool events) => new() { Overview = shown, History = history, Timeline = timeline, Window = UsageWindow.OneHour, To = To, Hidden = new HashSet<string> { "cpu-peak" }, ShowsEvents = events, Sort = TableSort.By("name") };

        var drawn = await Dispatcher.QueryAsync(Lay(overview, events: true));
        var cpu = drawn.Cpu!;
        Assert.Equal([300d, 1d], cpu.Series[0].Points.Select(point => point.Value));
        // Series order is average then peak: the average is shown, and the peak is hidden and
        // dashed.
        Assert.Equal([false, true], cpu.Series.Select(series => series.Hidden));
        Assert.True(cpu.Series[1].Dashed);
        Assert.Equal(To.AddHours(-1), cpu.From);
        Assert.Equal([500d, 2000d], cpu.Guides.Select(guide => guide.Value));
        // Only the Error and Warning entries become marks; the Normal rollout does not. The open
        // "down" entry has no End of its own and is drawn up to To.
        Assert.Equal(["down", "pressure"], cpu.Marks.Select(mark => mark.Key));
        Assert.Equal([StatusTone.Error, StatusTone.Warning], cpu.Marks.Select(mark => mark.Tone));
        Assert.Equal(To, cpu.Marks[0].End);

        // With NodesForbidden set, the allocatable guide is dropped, leaving only the requested
        // 500. Passing events: false leaves no marks.
        var forbidden = await Dispatcher.QueryAsync(Lay(overview with { NodesForbidden = true }, events: false));
        Assert.Equal([500d], forbidden.Cpu!.Guides.Select(guide => guide.Value));
        Assert.Empty(forbidden.Cpu.Marks);

        // The overview can come before its charts: the node table handed to the script is the one drawn with them.
        var script = JSInterop.SetupModule(ClusterOverview.Script);
        // The first render gets a drawing without its CPU chart, and the second render supplies
        // the full drawing. The single "keep" call must carry the element of the table drawn with
        // the charts.
        var page = Render<ClusterOverview>(parameters => parameters.Add(shown => shown.Drawing, drawn with { Cpu = null }));
        page.Render(parameters => parameters.Add(shown => shown.Drawing, drawn));
        // A non-null Id shows that the argument is an element reference captured from rendered
        // markup, not a default one.
        Assert.NotNull(((ElementReference)script.Invocations["keep"].Single().Arguments[0]!).Id);
    }

    [Fact]
    public async Task Workload_metrics_chart_each_container_with_its_own_guides_marks_and_recommendation()
    {
        // Only "app" declares a request and a limit (100 and 500 millicores); "side" declares
        // neither, so no guides come from them on its chart.
        var metrics = new WorkloadMetricsView { Kind = "Deployment", Namespace = "ns", Name = "web", Containers = [new() { Name = "app", SeriesKey = "app-series", CpuRequestMillicores = 100, CpuLimitMillicores = 500 }, new() { Name = "side", SeriesKey = "side-series" }] };
        // Only app-series has history: one point 10 minutes back averaging 70.
        var history = new UsageHistoryView { Context = "c", Window = UsageWindow.OneHour, Resolution = TimeSpan.FromMinutes(1), Series = [new() { Key = "app-series", Points = [Point(10, 70, 80)] }] };
        // Container entries name their container, so "restart" reaches only app and "oom" only
        // side. The rollout names no container and reaches both charts.
        var timeline = new TimelineView { Entries = [Entry("restart", TimelineEntryKind.ContainerRestarted, TimelineSeverity.Warning, 5, container: "app"), Entry("oom", TimelineEntryKind.ContainerTerminated, TimelineSeverity.Error, 6, container: "side", reason: "OOMKilled"), Entry("rollout", TimelineEntryKind.RolloutStarted, TimelineSeverity.Normal, 7)] };
        var recommendation = new RecommendationView { Kind = "Deployment", Namespace = "ns", Name = "web", Container = "app", Outcome = RecommendationOutcome.Recommended, CoveredHours = 48, Current = new() { CpuRequestMillicores = 100 }, Recommended = new() { CpuRequestMillicores = 50 } };

        // Hidden keys are scoped by container here: "side/cpu-used" hides only side's used-CPU
        // series.
        var drawn = await Dispatcher.QueryAsync(new LayWorkloadMetrics { Workload = new WorkloadReference { Kind = "Deployment", Namespace = "ns", Name = "web" }, Metrics = metrics, History = history, Timeline = timeline, Recommendations = new() { Context = "c", Recommendations = [recommendation] }, Window = UsageWindow.OneHour, To = To, Hidden = new HashSet<string> { "side/cpu-used" }, ShowsEvents = true });

        var (app, side) = (drawn.Containers[0], drawn.Containers[1]);
        Assert.Equal([70d], app.Cpu.Series[0].Points.Select(point => point.Value));
        // The guides are the request 100, the limit 500, and then the recommended request 50 from
        // the recommendation for container "app".
        Assert.Equal([100d, 500d, 50d], app.Cpu.Guides.Select(guide => guide.Value));
        Assert.Equal(["restart", "rollout"], app.Cpu.Marks.Select(mark => mark.Key));
        Assert.Equal(["oom", "rollout"], side.Cpu.Marks.Select(mark => mark.Key));
        Assert.Equal("OOMKilled", side.Cpu.Marks[0].Label);
        // The OOMKilled reason becomes the mark label. Its Error severity gives the Negative tone
        // here, whereas the overview case maps Error to StatusTone.Error.
        Assert.Equal(StatusTone.Negative, side.Cpu.Marks[0].Tone);
        Assert.True(side.Cpu.Series[0].Hidden);
        // "app" has a recommendation and "side" has none, so only app applies and Applicable holds
        // that one recommendation.
        Assert.True(app.Applies);
        Assert.False(side.Applies);
        Assert.Equal([recommendation], drawn.Applicable);
    }

    [Fact]
    public async Task The_topology_layers_its_graph_along_the_edges_with_tones_badges_and_usage()
    {
        TopologyResourceView Of(string kind, string name) => new() { Kind = kind, Namespace = "ns", Name = name };
        // The edges run svc to web to web-1, so a left-to-right layering places them in layers 0,
        // 1 and 2.
        var topology = new TopologyView
        {
            At = To,
            Nodes = [new() { Resource = Of("Pod", "web-1"), Health = ResourceHealth.Failing }, new() { Resource = Of("Deployment", "web"), Health = ResourceHealth.Healthy }, new() { Resource = Of("Service", "svc"), Health = ResourceHealth.Warning }],
            Edges = [new() { From = Of("Service", "svc"), To = Of("Deployment", "web"), Relation = TopologyRelation.Selects }, new() { From = Of("Deployment", "web"), To = Of("Pod", "web-1"), Relation = TopologyRelation.Owns }],
        };
        // The finding on web-1 stays active while the one on web is ignored, which sets the badge
        // counts asserted below.
        FindingView Finding(string kind, string name, bool ignored) => new() { Rule = "r", Severity = FindingSeverity.Error, Category = FindingCategory.Failure, Kind = kind, Namespace = "ns", Name = name, Ignored = ignored ? new() { Rule = "r", At = To } : null };
        var analysis = new ClusterAnalysisView { At = To, Findings = [Finding("Pod", "web-1", false), Finding("Deployment", "web", true)] };
        // Usage is given per pod but names its workload, so web-1's 100 millicores appear as the
        // detail of Deployment web.
        var usage = new ResourceUsageView { Availability = UsageAvailabilityKind.Available, Pods = [new() { Namespace = "ns", Name = "web-1", WorkloadKind = "Deployment", WorkloadName = "web", Metric = PodMetricKind.Ready, CpuMillicores = 100, MemoryBytes = 10 }] };
        var lay = new LayClusterTopology { Topology = topology, Analysis = analysis, Usage = usage, Options = new(), Direction = GraphDirection.LeftToRight };

        var drawn = await Dispatcher.QueryAsync(lay);
        var place = drawn.Graph!.Nodes.ToDictionary(node => node.Node.Label);
        Assert.Equal([0, 1, 2], new[] { "svc", "web", "web-1" }.Select(name => place[name].Layer));
        Assert.True(place["svc"].X < place["web"].X && place["web"].X < place["web-1"].X);
        // Failing health maps to Danger and Healthy maps to Success.
        Assert.Equal([StatusTone.Danger, StatusTone.Success], new[] { "web-1", "web" }.Select(name => place[name].Node.Tone));
        // web-1 counts its one active finding. web's only finding is ignored, so it has no badge
        // at all (null rather than 0).
        Assert.Equal([1, null], new[] { "web-1", "web" }.Select(name => place[name].Node.Badge));
        Assert.Equal(100, drawn.DetailOf(ClusterTopology.IdOf(Of("Deployment", "web")))!.CpuMillicores);
        Assert.Null(drawn.DetailOf(ClusterTopology.IdOf(Of("Service", "svc")))!.CpuMillicores);

        // Changing the direction with Previous set lays the graph out top to bottom. Assert.Same
        // shows that the details are the same instance as in the previous drawing.
        var turned = await Dispatcher.QueryAsync(lay with { Direction = GraphDirection.TopToBottom, Previous = drawn });
        var down = turned.Graph!.Nodes.ToDictionary(node => node.Node.Label);
        Assert.True(down["svc"].Y < down["web"].Y && down["web"].Y < down["web-1"].Y);
        Assert.Same(drawn.Details, turned.Details);
    }

    [Fact]
    public async Task The_timeline_lays_one_lane_per_resource_latest_first_and_picks_the_terminated_entry()
    {
        // Resource a has entries 50 and 120 minutes back. Resource b has an open pending entry 30
        // back and a terminated entry 40 back.
        var timeline = new TimelineView { Entries = [Entry("old", TimelineEntryKind.Event, TimelineSeverity.Normal, 50, name: "a"), Entry("gone", TimelineEntryKind.Event, TimelineSeverity.Normal, 120, name: "a"), Entry("pending", TimelineEntryKind.PodPending, TimelineSeverity.Warning, 30, name: "b", open: true), Entry("killed", TimelineEntryKind.ContainerTerminated, TimelineSeverity.Error, 40, name: "b")] };

        // Pick is 49 minutes back, which is closer to "old" than to "killed"; even so, "killed" is
        // the selection asserted below.
        var drawn = await Dispatcher.QueryAsync(new LayClusterTimeline { Timeline = timeline, Window = UsageWindow.OneHour, Following = false, To = To, Filters = new(), Sort = ClusterTimelineDrawing.TheFirstSort, Pick = To.AddMinutes(-49) });

        // b's latest entry (30 back) is newer than a's (50 back), so b's lane comes first.
        Assert.Equal(["Pod/ns/b", "Pod/ns/a"], drawn.Lanes.Lanes.Select(lane => lane.Of.Key));
        var pending = drawn.Lanes.Lanes[0].Pieces.Single(piece => piece.Item.Key == "pending");
        // The open pending entry is drawn to the window's right edge: its start plus its width
        // reaches 1 on the 0-to-1 scale, to six decimal places.
        Assert.Equal(1d, pending.Start + pending.Width, 6);
        // "gone" began 120 minutes back, before the one-hour window, so lane a keeps only "old".
        // The row list still holds "gone", newest first.
        Assert.Equal(["old"], drawn.Lanes.Lanes[1].Pieces.Select(piece => piece.Item.Key));
        Assert.Equal(["pending", "killed", "old", "gone"], drawn.Rows.Select(row => row.Key));
        Assert.Equal("killed", drawn.Selected);
    }

    [Fact]
    public async Task Findings_group_by_rule_under_their_worst_severity_with_the_ignored_apart()
    {
        FindingView Finding(string rule, FindingSeverity severity, FindingCategory category, string name, bool ignored = false) => new() { Rule = rule, Severity = severity, Category = category, Kind = "Pod", Namespace = "ns", Name = name, Ignored = ignored ? new() { Rule = rule, At = To } : null };
        // "crash" has a Warning finding and an Error finding, so the rule sits under its worst
        // severity, Error. "probe" has two Warnings, one of them ignored.
        var analysis = new ClusterAnalysisView { At = To, Findings = [Finding("crash", FindingSeverity.Warning, FindingCategory.Failure, "a"), Finding("crash", FindingSeverity.Error, FindingCategory.Failure, "b"), Finding("probe", FindingSeverity.Warning, FindingCategory.Reliability, "c"), Finding("probe", FindingSeverity.Warning, FindingCategory.Reliability, "d", ignored: true)] };
        // Collapsed holds group keys of the form kind|value, for example severity|Error.
        LayClusterFindings Lay(FindingCategory? category = null, bool ignored = false, params string[] collapsed) => new() { Analysis = analysis, Category = category, ShowIgnored = ignored, Collapsed = new HashSet<string>(collapsed) };

        var drawn = await Dispatcher.QueryAsync(Lay(collapsed: "severity|Error"));
        Assert.Equal(["severity|Error", "severity|Warning"], drawn.Rows.Items.Select(item => item.Key));
        Assert.Equal(["rule|crash"], drawn.Rows.Items[0].Children!.Select(item => item.Key));
        Assert.Equal(2, drawn.Rows.Items[0].Children![0].Children!.Count);
        // Collapsing severity|Error removes only that key from Expanded; its rule group rule|crash
        // stays expanded and keeps both crash findings.
        Assert.DoesNotContain("severity|Error", drawn.Rows.Expanded);
        Assert.Contains("rule|crash", drawn.Rows.Expanded);
        // Three findings are shown, and the ignored "d" is counted separately.
        Assert.Equal((3, 1), (drawn.ShownCount, drawn.IgnoredCount));

        // Filtering to Reliability with ShowIgnored keeps only probe. "c" goes under
        // severity|Warning and "d" under a separate "ignored|" group whose key has an empty value.
        var ignored = await Dispatcher.QueryAsync(Lay(FindingCategory.Reliability, ignored: true));
        Assert.Equal(["severity|Warning", "ignored|"], ignored.Rows.Items.Select(item => item.Key));
        // Rows carry only keys; FindingOf maps a leaf key back to its finding.
        Assert.Equal("d", ignored.FindingOf(ignored.Rows.Items[1].Children![0].Children![0].Key)!.Name);

        // No finding has the Recommendation category, so none is visible while Found stays true.
        var none = await Dispatcher.QueryAsync(Lay(FindingCategory.Recommendation));
        Assert.Equal((0, true), (none.VisibleCount, none.Found));
    }

    [Fact]
    public async Task A_dashboard_chart_names_its_unlabelled_series_after_the_panel_and_says_why_it_is_empty()
    {
        var chart = new DashboardChartView { Id = Guid.NewGuid(), Title = "Requests", Query = "sum(rate(x[5m]))", Format = DashboardChartFormatKind.PerSecond };
        // The first series uses the empty label set "{}" as both its key and its name. The second
        // is labelled pod "a" and has no points.
        var read = new DashboardChartReadView { Series = [new() { Key = "{}", Name = "{}", Points = [new() { At = To.AddMinutes(-1), Value = 4.5 }] }, new() { Key = "{pod=\"a\"}", Name = "a" }] };
        // Hidden keys join the chart id in N format with the series key, so only the pod "a"
        // series is hidden.
        LayDashboardChart Lay(DashboardChartReadView? answer, bool noPrometheus = false) => new() { Chart = chart, Read = answer, Window = UsageWindow.OneHour, To = To, Hidden = new HashSet<string> { $"{chart.Id:N}/{{pod=\"a\"}}" }, NoPrometheus = noPrometheus };

        var drawn = await Dispatcher.QueryAsync(Lay(read));
        Assert.Null(drawn.Error);
        // The unlabelled "{}" series takes the panel title "Requests" as its name.
        Assert.Equal(["Requests", "a"], drawn.Chart.Series.Select(series => series.Name));
        // Two series are drawn and one is shown, because the other is hidden.
        Assert.Equal((2, 1), (drawn.Drawn, drawn.Shown));
        // The PerSecond format maps to the chart's Rate value format.
        Assert.Equal(Jalronor.Sdk.Ui.Components.Charts.ChartValueFormat.Rate, drawn.Chart.Format);
        Assert.Equal(DashboardChartEmptyKind.Nothing, drawn.Empty);
        // A Percent chart's values are 0-to-1 ratios.
        var ratio = await Dispatcher.QueryAsync(Lay(read) with { Chart = chart with { Format = DashboardChartFormatKind.Percent } });
        // Worked case: 0.42 is shown as the number 42 formatted with the current culture's "0.#"
        // pattern, followed by " %".
        Assert.Equal(42d.ToString("0.#") + " %", ratio.Chart.Say(0.42));

        // An error in the read passes through to the drawing unchanged.
        Assert.Equal("no endpoint", (await Dispatcher.QueryAsync(Lay(read with { Error = "no endpoint" }))).Error);
        // With NoPrometheus set, nothing is drawn even though series were read, and the empty kind
        // says why. A null read gives NotRead instead.
        var none = await Dispatcher.QueryAsync(Lay(read, noPrometheus: true));
        Assert.Equal((0, DashboardChartEmptyKind.NoPrometheus), (none.Drawn, none.Empty));
        Assert.Equal(DashboardChartEmptyKind.NotRead, (await Dispatcher.QueryAsync(Lay(null))).Empty);
    }
}
