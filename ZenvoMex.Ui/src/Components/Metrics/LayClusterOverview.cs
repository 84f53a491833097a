using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Timeline;
using Jalronor.Sdk.Ui.Components.Tables;

namespace ZenvoMex.Ui.Components.Metrics;

/// <summary>
///     Query for the cluster overview drawing: the cluster's read models
///     together with the selected window, the hidden metrics, whether the
///     events row shows, the table sort and the drawing built before.
/// </summary>
internal sealed record LayClusterOverview : IQuery<ClusterOverviewDrawing>
{
    /**<summary>The cluster's overview read model.</summary>*/
    public ClusterOverviewView Overview { get; init; }

    /**<summary>The usage history over the window — the sparkline per metric.</summary>*/
    public UsageHistoryView History { get; init; }

    /**<summary>The timeline.</summary>*/
    public ZenvoMex.Contracts.Timeline.TimelineView Timeline { get; init; }

    /**<summary>The count of recent warning events — `null` when unknown.</summary>*/
    public int? RecentWarnings { get; init; }

    /**<summary>The cluster's analysis view, or `null` where none is available.</summary>*/
    public ClusterAnalysisView? Analysis { get; init; }

    /**<summary>The configured metrics sources, or `null` where the runtime does not report them.</summary>*/
    public MetricsSourcesView? Sources { get; init; }

    /**<summary>The selected lookback window.</summary>*/
    required public UsageWindow Window { get; init; }

    /**<summary>Right window edge.</summary>*/
    required public DateTimeOffset To { get; init; }

    /**<summary>Local hidden-metrics set.</summary>*/
    required public IReadOnlySet<string> Hidden { get; init; }

    /**<summary>Whether the events row shows.</summary>*/
    required public bool ShowsEvents { get; init; }

    /**<summary>The table's declared sort.</summary>*/
    required public TableSort Sort { get; init; }

    /**<summary>The drawing built before, carried forward — `null` when there is none.</summary>*/
    public ClusterOverviewDrawing? Previous { get; init; }
}
