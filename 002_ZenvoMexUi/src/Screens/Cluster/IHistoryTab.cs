using Jalronor.Sdk.Ui;
using ZenvoMex.Contracts.Metrics;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>A tab that reads a window of usage history and redraws it on every tick: the overview, a
/// workload's metrics and a dashboard.</summary>
internal interface IHistoryTab
{
    /// <summary>The window read from.</summary>
    UsageWindow Window { get; set; }

    /// <summary>The names of the series the chart does not draw.</summary>
    IReadOnlySet<string> Hidden { get; set; }

    /// <summary>The context the running read was for.</summary>
    string? ReadContext { get; set; }

    /// <summary>Cancels the running read.</summary>
    CancellationTokenSource? Reading { get; set; }

    /// <summary>Reads the window again.</summary>
    Func<CancellationToken, Task<long>>? Refresh { get; set; }

    /// <summary>Counts the reads, so the chart redraws on each.</summary>
    ObservedState<long> Ticks { get; }
}
