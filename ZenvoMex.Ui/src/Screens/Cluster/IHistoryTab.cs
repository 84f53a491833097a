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

    /// <summary>What usage metrics are there to read.</summary>
    MetricsSourcesView? Sources { get; set; }

    /// <summary>When the last read was taken; null until one was.</summary>
    DateTimeOffset? ReadAt { get; set; }

    /// <summary>The number of the next read, so a later read wins over an earlier one.</summary>
    long NextReading();
}
