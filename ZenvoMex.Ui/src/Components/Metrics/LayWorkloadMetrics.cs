/*
 * Immutable input for a query that yields a WorkloadMetricsDrawing. The workload, window, To
 * instant, Hidden set and events flag must be set when it is created. The five views and the
 * earlier drawing are optional and stay null if not given.
 */
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Recommendations;
using ZenvoMex.Contracts.Timeline;
using WorkloadReference = ZenvoMex.Domain.Metrics.WorkloadReference;

namespace ZenvoMex.Ui.Components.Metrics;

/// <summary>
/// Drawing query for one workload: its measurements, history and timeline, reduced to a structure the
/// chart draws.
/// </summary>
internal sealed record LayWorkloadMetrics : IQuery<WorkloadMetricsDrawing>
{
    public required WorkloadReference Workload { get; init; }
    public WorkloadMetricsView? Metrics { get; init; }
    public UsageHistoryView? History { get; init; }
    public TimelineView? Timeline { get; init; }
    public RecommendationsView? Recommendations { get; init; }
    public MetricsSourcesView? Sources { get; init; }
    public required UsageWindow Window { get; init; }
    public required DateTimeOffset To { get; init; }
    public required IReadOnlySet<string> Hidden { get; init; }
    public required bool ShowsEvents { get; init; }
    /// <summary>
    /// Has the same type as this query's result, so an earlier drawing can be passed back in.
    /// </summary>
    public WorkloadMetricsDrawing? Previous { get; init; }
}
