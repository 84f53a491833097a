using System.Collections.Immutable;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Ui.Components.Charts;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Ui.Components.Metrics;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Dashboards;

/// <summary>What the query yields: the chart ready for the line chart, why it is empty, and the counts the cut is
/// reported from.</summary>
public sealed record DashboardChartDrawing
{
    /// <summary>Empty means "no series to plot"; the badge is the reason.</summary>
    public required LineChartDrawing Chart { get; init; }

    /// <summary>Why the chart has nothing in it: it has not been read, Prometheus was not reached, or the answer was empty.</summary>
    public required DashboardChartEmptyKind Empty { get; init; }

    /// <summary>Set when Prometheus answered with an error.</summary>
    public string? Error { get; init; }

    /// <summary>Set when the query went unanswered; the panel says so rather than presenting an empty chart.</summary>
    public bool Unanswered { get; init; }

    /// <summary>Series Prometheus returned that the panel's display limit left out.</summary>
    public int LeftOut { get; init; }

    /// <summary>Series handed to the chart.</summary>
    public int Drawn { get; init; }

    /// <summary>Series handed to the chart that are not hidden.</summary>
    public int Shown { get; init; }

    /// <summary>Set when the result was cut.</summary>
    public bool Cut { get; init; }

    /// <summary>
    /// Not set by the handler shown here; it stays zero unless set elsewhere.
    /// </summary>
    internal long Ticket { get; init; }

    /// <summary>A chart still due plotting: empty, saying nothing yet.</summary>
    public static DashboardChartDrawing Before(
        DashboardChartFormatKind format,
        UsageWindow window,
        DateTimeOffset to) =>
        new()
        {
            Chart = LineChartDrawing.Of([], to - ClusterOverview.SpanOf(window), to, format: DashboardBoard.FormatOf(format)),
            Empty = DashboardChartEmptyKind.NotRead,
        };
}

/// <summary>One query-backed panel's chart. The one place <see cref="DashboardChartView"/> meets <see cref="LineChart"/>,
/// and so the one place a Prometheus answer decides whether the panel chart reads as a graph or as a reason.</summary>
internal sealed record LayDashboardChart : IQuery<DashboardChartDrawing>
{
    /// <summary>
    /// The panel supplies the title for the unlabelled series, the display format, and the prefix
    /// for hidden-series keys.
    /// </summary>
    public required DashboardChartView Chart { get; init; }

    /// <summary>Null when there is nothing read to draw.</summary>
    public DashboardChartReadView? Read { get; init; }

    public required UsageWindow Window { get; init; }
    public required DateTimeOffset To { get; init; }
    /// <summary>
    /// Holds board-wide series keys as built by DashboardBoard.SeriesKeyOf, not raw Prometheus
    /// keys.
    /// </summary>
    public required IReadOnlySet<string> Hidden { get; init; }

    /// <summary>Set when there is no Prometheus to query.</summary>
    public bool NoPrometheus { get; init; }
}

internal sealed class LayDashboardChartHandler : IQueryHandler<LayDashboardChart, DashboardChartDrawing>
{
    /// <summary>Prometheus's name for a query that carried no <c>by</c> clause: a single unlabelled series. The panel has
    /// the better name, so it names that one.</summary>
    private const string TheUnlabelled = "{}";

    public Task<DashboardChartDrawing> HandleAsync(LayDashboardChart query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var panel = query.Chart;
        // With no Prometheus any read is ignored, so a stale answer never draws over the
        // NoPrometheus reason.
        var read = query.NoPrometheus ? null : query.Read;

        var series = new List<ChartSeries>();
        // A null read yields no series, so the chart still spans the window but plots nothing.
        foreach (var drawn in read?.Series ?? [])
        {
            // Sized from Points.Count up front; the loop fills every slot, so the count must match
            // what enumeration yields.
            var points = new ChartPoint[drawn.Points.Count];
            var at = 0;
            foreach (var point in drawn.Points)
            {
                points[at++] = new ChartPoint { At = point.At, Value = point.Value };
            }

            // Series keep the order the read returned them in; Drawn counts exactly these.
            series.Add(new ChartSeries
            {
                Key = drawn.Key,
                Name = drawn.Key == TheUnlabelled ? panel.Title : drawn.Name,
                Points = points,
                Hidden = query.Hidden.Contains(DashboardBoard.SeriesKeyOf(panel, drawn.Key)),
            });
        }

        // The time axis ends at To and spans the window whether or not any series came back,
        // matching what Before draws.
        var drawing = LineChartDrawing.Of(
            series,
            query.To - ClusterOverview.SpanOf(query.Window),
            query.To,
            format: DashboardBoard.FormatOf(panel.Format));

        // Empty is set even when series exist; it only counts once the chart has nothing to plot,
        // so Nothing means read and empty.
        return Task.FromResult(new DashboardChartDrawing
        {
            Chart = drawing,
            Empty = query.NoPrometheus ? DashboardChartEmptyKind.NoPrometheus : read is null ? DashboardChartEmptyKind.NotRead : DashboardChartEmptyKind.Nothing,
            Error = string.IsNullOrEmpty(read?.Error) ? null : read.Error,
            Unanswered = read?.Unanswered == true,
            LeftOut = read?.LeftOut ?? 0,
            Drawn = series.Count,
            Shown = series.Count(each => !each.Hidden),
            Cut = read?.Cut == true,
        });
    }
}
