using System.Linq;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Ui.Components.Charts;
using Jalronor.Sdk.Ui.Components.Tables;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Timeline;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Metrics;

/// <summary>
/// Draws the <see cref="ClusterOverview"/> charts for one <see cref="LayClusterOverview"/>: the drawn <see cref="UsageHistoryView"/>
/// becomes the CPU and memory <see cref="LineChartDrawing"/>s, the <see cref="ClusterOverviewView"/> becomes the node
/// table rows, the analysis folds into the <see cref="ClusterOverviewFindings"/> tally and the timeline's pressure and readiness
/// spans into the <see cref="ChartMark"/> band. A piece whose inputs are unchanged since the query's
/// <see cref="LayClusterOverview.Previous"/> drawing is reused from it.
/// </summary>
internal sealed class LayClusterOverviewHandler(IStringLocalizer<ClusterOverview> text) : IQueryHandler<LayClusterOverview, ClusterOverviewDrawing>
{
    /// <summary>
    /// Draws the charts for <paramref name="query"/>.
    /// </summary>
    /// <param name="query">The query to run.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The result.</returns>
    public Task<ClusterOverviewDrawing> HandleAsync(LayClusterOverview query, CancellationToken cancellationToken)
    {
        // 1. We refuse a missing query. \\
        ArgumentNullException.ThrowIfNull(query);

        // 2. The previous drawing, what it was drawn for, and where this drawing's window starts. \\
        var was = query.Previous;
        var done = was?.Of;
        // The window ends at the queried moment and reaches back one window span, so both charts
        // share the same start and end.
        var from = query.To - ClusterOverview.SpanOf(query.Window);

        // 3. We reuse the previous band of marks when its timeline, event switch and moment are unchanged, and note whether the window and the marks held. \\
        var marks = was != null && done is not null && SameMarks(done, query) ? was.Marks : MarksOf(query);
        // The window held only when the moment and window match and the band of marks is the very
        // same list; a freshly built band is never the previous one, so any new marks force both
        // charts to be redrawn.
        var timed = done is not null && done.To == query.To && done.Window == query.Window && was!.Marks == marks;

        // 4. The drawn history and its cluster series. \\
        var history = query.History;
        // Only the series keyed "Cluster" feeds the charts; without it the series is null and both
        // charts are drawn with no points rather than failing.
        var series = history?.Series.FirstOrDefault(series => series.Key == ClusterOverview.TheClusterSeries)?.Points;

        // 5. Each metric's used-versus-peak chart, reused when nothing it is drawn from moved: \\
        var held = done is not null && ReferenceEquals(done.History, query.History);
        LineChartDrawing? cpu = null, memory = null;
        if (query.Overview is { } overview)
        {
            // The single & keeps all three checks evaluated; with no previous drawing the nullable
            // comparison becomes null == bool, which is false, so nothing is reused.
            var fresh = timed & held & (done?.Overview?.NodesForbidden == overview.NodesForbidden);
            // A chart is reused only if the window, moment, marks and history all held, the
            // forbidden-nodes switch is unchanged (it drops the allocatable guide), this metric's
            // capacity compares equal and the same used and peak series are hidden; any change
            // redraws it from the current series.
            cpu = fresh && done!.Overview!.Cpu == overview.Cpu && SameHidden(done, query, ClusterOverview.CpuUsed, ClusterOverview.CpuPeak) ? was!.Cpu : LineChartDrawing.Of(SeriesOf(series, query.Hidden, ClusterOverview.CpuUsed, ClusterOverview.CpuPeak, point => point.AverageCpuMillicores, point => point.MaxCpuMillicores), from, query.To, GuidesOf(overview.Cpu, overview.NodesForbidden), marks, ChartValueFormat.Millicores);
            memory = fresh && done!.Overview!.Memory == overview.Memory && SameHidden(done, query, ClusterOverview.MemoryUsed, ClusterOverview.MemoryPeak) ? was!.Memory : LineChartDrawing.Of(SeriesOf(series, query.Hidden, ClusterOverview.MemoryUsed, ClusterOverview.MemoryPeak, point => point.AverageMemoryBytes, point => point.MaxMemoryBytes), from, query.To, GuidesOf(overview.Memory, overview.NodesForbidden), marks, ChartValueFormat.Bytes);
        }

        // 6. The drawing, with each listed family reused unchanged when its input did not move. \\
        return Task.FromResult(new ClusterOverviewDrawing { Window = query.Window, ShowsEvents = query.ShowsEvents, Sort = query.Sort, Overview = query.Overview, History = query.History, Sources = query.Sources, Nodes = was is null || done is null || done.Overview?.NodeList != query.Overview?.NodeList || !ReferenceEquals(done.Sort, query.Sort) ? TableRows<NodeOverviewView>.Of(Ordered(query.Overview?.NodeList ?? [], query.Sort), node => node.Name) : was.Nodes, Cpu = cpu, Memory = memory, Origin = history is null ? null : held && done!.To.ToLocalTime().Date == query.To.ToLocalTime().Date ? was!.Origin : OriginOf(history, query.To), ProxyForbidden = query is { Sources.Forbidden: true, History.Prometheus: null }, RecentWarnings = query.RecentWarnings, Findings = query.Analysis is { } analysis ? done is not null && ReferenceEquals(done.Analysis, analysis) ? was!.Findings : FindingsOf(analysis) : null, Marks = marks, Of = query with { Previous = null } });
    }

    /// <summary>
    /// Whether <paramref name="was"/> was drawn for the marked timeline, the event switch and the moment <paramref name="query"/> now draws.
    /// </summary>
    /// <param name="was">What the previous drawing was drawn for.</param>
    /// <param name="query">The query now being drawn.</param>
    /// <returns>Whether the previous drawing's band of marks is still this query's band.</returns>
    private static bool SameMarks(LayClusterOverview was, LayClusterOverview query) => ReferenceEquals(was.Timeline, query.Timeline) && was.ShowsEvents == query.ShowsEvents && was.To == query.To;

    /// <summary>
    /// Whether <paramref name="was"/> and <paramref name="query"/> hide the same drawn series.
    /// </summary>
    /// <param name="was">What the previous drawing was drawn for.</param>
    /// <param name="query">The query now being drawn.</param>
    /// <param name="used">The key of the used series.</param>
    /// <param name="peak">The key of the peak series.</param>
    /// <returns>Whether the cluster history still hides exactly what it did.</returns>
    private static bool SameHidden(LayClusterOverview was, LayClusterOverview query, string used, string peak) => was.Hidden.Contains(used) == query.Hidden.Contains(used) && was.Hidden.Contains(peak) == query.Hidden.Contains(peak);

    /// <summary>
    /// The events the query's timeline records, one per entry across its whole span.
    /// </summary>
    /// <param name="query">The query whose timeline to read.</param>
    /// <returns>The marks; empty when event overlays are off or no timeline was built.</returns>
    private IReadOnlyList<ChartMark> MarksOf(LayClusterOverview query)
    {
        // With event overlays off or no timeline, the band is empty, so the charts draw no marks.
        if (!query.ShowsEvents || query.Timeline is not { } timeline) return [];
        var marks = new List<ChartMark>();
        // An entry still open has no end, so its mark runs to the drawn moment; error entries read
        // as not ready, all others as pressure with their reason.
        marks.AddRange(timeline.Entries.Where(entry => entry.Kind == TimelineEntryKind.Event).Select(entry => new ChartMark { Key = entry.Key, At = entry.Start, End = entry.End ?? query.To, Label = entry.Severity == TimelineSeverity.Error ? text["ClusterOverview_Mark_NotReady", entry.Resource.Name] : text["ClusterOverview_Mark_Pressure", entry.Resource.Name, entry.Reason], Tone = entry.Severity == TimelineSeverity.Error ? StatusTone.Error : StatusTone.Warning }));
        return marks;
    }

    /// <summary>
    /// The used-versus-peak series pair over <paramref name="points"/>, with the given series keys and the queried hidden set.
    /// </summary>
    /// <param name="points">The drawn cluster points; empty when the metric was not sampled.</param>
    /// <param name="hidden">The series the query hides.</param>
    /// <param name="used">The key of the used series.</param>
    /// <param name="peak">The key of the peak series.</param>
    /// <param name="average">How to read each point's average, in raw units.</param>
    /// <param name="max">How to read each point's peak, in raw units.</param>
    /// <returns>The used series, then the peak series drawn dashed.</returns>
    private IReadOnlyList<ChartSeries> SeriesOf(IReadOnlyList<UsagePointView>? points, IReadOnlySet<string> hidden, string used, string peak, Func<UsagePointView, long> average, Func<UsagePointView, long> max)
    {
        // Both arrays are sized once from the point count, so the used and peak series always have
        // the same length and timestamps; a null list gives two empty series.
        var count = points?.Count ?? 0;
        var averages = new ChartPoint[count];
        var peaks = new ChartPoint[count];
        var index = 0;
        foreach (var point in points ?? [])
        {
            averages[index] = new() { At = point.At, Value = average(point) };
            peaks[index] = new() { At = point.At, Value = max(point) };
            index++;
        }
        // The peak series is drawn dashed so it can be told from the used line; each series is
        // hidden on its own key.
        return [new() { Key = used, Name = text["ClusterOverview_UsedSeries"], Points = averages, Hidden = hidden.Contains(used) }, new() { Key = peak, Name = text["ClusterOverview_PeakSeries"], Points = peaks, Hidden = hidden.Contains(peak), Dashed = true }];
    }

    /// <summary>
    /// The request and allocatable guides of <paramref name="capacity"/>.
    /// </summary>
    /// <param name="capacity">The computed cluster metric.</param>
    /// <param name="nodesForbidden">Whether the user may not read the nodes the allocatable guide is a sum over.</param>
    /// <returns>The guides, or only the request guide when <paramref name="nodesForbidden"/>.</returns>
    private IReadOnlyList<ChartGuide> GuidesOf(ClusterCapacityView capacity, bool nodesForbidden) => nodesForbidden ? [new() { Name = text["ClusterOverview_RequestedGuide"], Value = capacity.Requested }] : [new() { Name = text["ClusterOverview_RequestedGuide"], Value = capacity.Requested }, new() { Name = text["ClusterOverview_AllocatableGuide"], Value = capacity.Allocatable }];

    /// <summary>
    /// <paramref name="nodes"/> ordered by the requested <paramref name="sort"/>.
    /// </summary>
    /// <param name="nodes">The nodes to order.</param>
    /// <param name="sort">The column to order by.</param>
    /// <returns>The ordered nodes.</returns>
    private static IReadOnlyList<NodeOverviewView> Ordered(IReadOnlyList<NodeOverviewView> nodes, TableSort sort) => Tables.TableOrder.Order(sort, nodes, (column, x, y) => column switch { "status" => string.Compare(x.Status, y.Status, StringComparison.Ordinal), "cpu" => Nullable.Compare(x.CpuMillicores, y.CpuMillicores), "cpu-share" => Nullable.Compare(x.CpuOfAllocatable, y.CpuOfAllocatable), "memory" => Nullable.Compare(x.MemoryBytes, y.MemoryBytes), "memory-share" => Nullable.Compare(x.MemoryOfAllocatable, y.MemoryOfAllocatable), "pods" => x.Pods.CompareTo(y.Pods), _ => string.Compare(x.Name, y.Name, StringComparison.Ordinal) });

    /// <summary>
    /// Where the drawn <paramref name="history"/> comes from.
    /// </summary>
    /// <param name="history">The drawn history.</param>
    /// <param name="to">The drawn moment.</param>
    /// <returns>The provenance, localised and ready to render.</returns>
    private DrawnMessage OriginOf(UsageHistoryView history, DateTimeOffset to)
    {
        // 1. From Prometheus, when it served the drawn cluster series. \\
        var drawn = history.Series.FirstOrDefault(series => series.Key == ClusterOverview.TheClusterSeries);
        // Each branch below assigns the message exactly once, so the caption always has one
        // wording.
        LocalizedString message;
        // Prometheus is named only when it served the cluster series and an endpoint is recorded;
        // otherwise the caption falls through to the unanswered or sampled wording.
        if (drawn?.Source == UsageSourceKind.Prometheus && history is { Prometheus: { } endpoint }) message = text["ClusterOverview_FromPrometheus", endpoint.Name];

        // 2. Or because Prometheus left it unanswered. \\
        else if (history?.PrometheusUnanswered == true) message = text["ClusterOverview_PrometheusUnanswered"];

        // 3. Otherwise, from the instrumentation. \\
        else if (drawn?.Since is { } since) message = text["ClusterOverview_SampledSince", WhenOf(since, to)];
        else message = text["ClusterOverview_Sampled"];
        // The resource key is kept with the localised text so the message can be rendered as
        // drawn.
        return new(message.Name, message.Value);
    }

    /// <summary>
    /// <paramref name="instant"/> worded for a caption: its time alone when it is on the day being drawn, its date and time otherwise.
    /// </summary>
    /// <param name="instant">When the instrumentation first sampled the drawn series.</param>
    /// <param name="to">The drawn moment.</param>
    /// <returns>The text.</returns>
    private static string WhenOf(DateTimeOffset instant, DateTimeOffset to)
    {
        // Both instants are compared on the local calendar day, so a sample from before local
        // midnight shows its date as well as its time.
        var local = instant.ToLocalTime();
        return local.Date == to.ToLocalTime().Date ? local.ToString("t", System.Globalization.CultureInfo.CurrentCulture) : local.ToString("g", System.Globalization.CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// The tally per severity and the slack the analysis counted.
    /// </summary>
    /// <param name="analysis">The analysis.</param>
    /// <returns>The findings.</returns>
    private static ClusterOverviewFindings FindingsOf(ClusterAnalysisView analysis) => new(analysis.CountOf(FindingSeverity.Error), analysis.CountOf(FindingSeverity.Warning), analysis.CountOf(FindingSeverity.Information), analysis.CpuSlackMillicores, analysis.MemorySlackBytes);
}
