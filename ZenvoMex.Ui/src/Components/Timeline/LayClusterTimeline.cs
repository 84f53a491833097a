using ZenvoMex.Contracts.Metrics;
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Timeline;
using Jalronor.Sdk.Ui.Components.Tables;

namespace ZenvoMex.Ui.Components.Timeline;

/// <summary>
/// Asks for the thing the timeline draws — which rows survive the filters, and which lane each one sits in.
/// </summary>
internal sealed record LayClusterTimeline : IQuery<ClusterTimelineDrawing>
{
    public TimelineView? Timeline { get; init; }
    public bool Any { get; init; }
    public required UsageWindow Window { get; init; }
    public required bool Following { get; init; }
    public required DateTimeOffset To { get; init; }
    /// <summary>
    /// Now is optional, while To is required.
    /// </summary>
    public DateTimeOffset? Now { get; init; }
    public required TimelineFilters Filters { get; init; }
    public required TableSort Sort { get; init; }
    public string? Selected { get; init; }
    /// <summary>
    /// Pick and PickKey are separate from Selected. Both are optional.
    /// </summary>
    public DateTimeOffset? Pick { get; init; }
    public string? PickKey { get; init; }
    public TimelineResourceView? Focus { get; init; }
    /// <summary>
    /// This is the drawing from the last recompute, if there was one. The drawing keeps its lanes
    /// so that derived detail can be rebuilt without laying out the lanes again.
    /// </summary>
    public ClusterTimelineDrawing? Previous { get; init; }
}
