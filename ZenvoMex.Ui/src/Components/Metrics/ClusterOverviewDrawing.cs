using ZenvoMex.Contracts.Metrics;
using Jalronor.Sdk.Ui.Components.Charts;
using Jalronor.Sdk.Ui.Components.Tables;

namespace ZenvoMex.Ui.Components.Metrics;

/// <summary>
///     The metrics dashboard's state.
/// </summary>
public sealed record ClusterOverviewDrawing
{
    /// <summary>
    ///     The page before the first answer: the window, the events toggle and the sort, and nothing else yet.
    /// </summary>
    public static ClusterOverviewDrawing Before(UsageWindow window, bool showsEvents, TableSort sort)
    {
        // The window and the toggle are values, but the sort is a reference, so a missing one
        // fails here rather than when the table is drawn.
        ArgumentNullException.ThrowIfNull(sort);
        // Every section besides these three stays at its default, null or empty, until its own
        // answer fills it.
        return new()
        {
            Window = window,
            ShowsEvents = showsEvents,
            Sort = sort
        };
    }

    /// <summary>
    /// The time span every usage figure and chart covers.
    /// </summary>
    public required UsageWindow Window { get; init; }

    /// <summary>
    ///     Whether the page is on the events listing rather than the overview.
    /// </summary>
    public required bool ShowsEvents { get; init; }

    /// <summary>The column the node table is ordered by.</summary>
    public required TableSort Sort { get; init; }

    /// <summary>
    /// Each section stays null until its answer comes, so the page can show the ones that have
    /// arrived while the rest are pending.
    /// </summary>
    public ClusterOverviewView? Overview { get; init; }
    public UsageHistoryView? History { get; init; }
    public MetricsSourcesView? Sources { get; init; }
    /// <summary>
    /// Never null, so the table can draw before any nodes arrive.
    /// </summary>
    public TableRows<NodeOverviewView> Nodes { get; init; } = NoNodes;
    public LineChartDrawing? Cpu { get; init; }
    public LineChartDrawing? Memory { get; init; }

    /// <summary>
    ///     Why the client paints nothing, or <see langword="null" /> while it still paints everything.
    /// </summary>
    public DrawnMessage? Origin { get; init; }

    /// <summary>
    ///     Whether the proxy is up but <c>get nodes.metrics.k8s.io</c> is Forbidden.
    ///     <see langword="false" /> until asked.
    /// </summary>
    public bool ProxyForbidden { get; init; }

    /// <summary>
    ///     How many warnings the cluster's events hold.
    ///     <see langword="null" /> until asked.
    /// </summary>
    public int? RecentWarnings { get; init; }

    /// <summary>
    ///     What the cluster's events hold.
    /// </summary>
    public ClusterOverviewFindings? Findings { get; init; }

    internal LayClusterOverview? Of { get; init; }

    /// <summary>The labelled moments on the chart.</summary>
    internal IReadOnlyList<ChartMark> Marks { get; init; } = [];

    /// <summary>Which asking this paints, so one that lost the race cannot.</summary>
    internal long Ticket { get; init; }

    /// <summary>
    /// One shared empty table, so every drawing starts with no node rows instead of null; the key
    /// selector orders rows by node name.
    /// </summary>
    private static TableRows<NodeOverviewView> NoNodes { get; } =
        TableRows<NodeOverviewView>.Of(Array.Empty<NodeOverviewView>(), node => node.Name);
}

/// <summary>
///     What a cluster's events say about it.
/// </summary>
public sealed record ClusterOverviewFindings(
    int Errors,
    int Warnings,
    int Information,
    long CpuSlackMillicores,
    long MemorySlackBytes);
