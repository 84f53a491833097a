/*
 * Holds what a workload metrics view draws: the usage window, whether events are shown, optional
 * metric, history, recommendation and source views, and per-container drawings. Before builds a
 * starting drawing with just the window and the events flag, leaving the lists and Marked empty.
 */
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Recommendations;
using ZenvoMex.Contracts.Timeline;

namespace ZenvoMex.Ui.Components.Metrics;

public sealed record WorkloadMetricsDrawing
{
    public required UsageWindow Window { get; init; }
    public required bool ShowsEvents { get; init; }
    public WorkloadMetricsView? Metrics { get; init; }
    public UsageHistoryView? History { get; init; }
    public RecommendationsView? Recommendations { get; init; }
    public MetricsSourcesView? Sources { get; init; }
    public IReadOnlyList<ContainerMetricsDrawing> Containers { get; init; } = Array.Empty<ContainerMetricsDrawing>();
    public IReadOnlyList<RecommendationView> Applicable { get; init; } = Array.Empty<RecommendationView>();
    /// <summary>
    /// Empty by default through one shared ordinal-keyed dictionary rather than a new one per
    /// drawing.
    /// </summary>
    internal IReadOnlyDictionary<string, TimelineEntryView> Marked { get; init; } = NoEntries;
    /// <summary>
    /// Defaults to null!, so a drawing made by Before carries no LayWorkloadMetrics.
    /// </summary>
    internal LayWorkloadMetrics Of { get; init; } = null!;
    internal long Ticket { get; init; }

    private static IReadOnlyDictionary<string, TimelineEntryView> NoEntries { get; } =
        new Dictionary<string, TimelineEntryView>(StringComparer.Ordinal);

    /// <summary>The figures: the window, whether the timeline can mark events.</summary>
    public static WorkloadMetricsDrawing Before(UsageWindow window, bool showsEvents)
        => new() { Window = window, ShowsEvents = showsEvents };
}
