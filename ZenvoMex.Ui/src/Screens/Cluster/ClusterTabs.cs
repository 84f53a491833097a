using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Tables;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Recommendations;
using ZenvoMex.Contracts.Timeline;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Domain.Sessions;
using UsageWindow = ZenvoMex.Contracts.Metrics.UsageWindow;
using ZenvoMex.Ui.Components.Metrics;
using System.Collections.Immutable;
using Microsoft.AspNetCore.Components;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>The open cluster's overview tab: the recent cluster history, the whole cluster at a glance, and the
/// workloads that need the eye.</summary>
internal sealed class OverviewTab : ClusterTab, IHistoryTab
{
    /// <summary>The one read the overview's page feeds its chart: the overview, its recent warnings, its window of
    /// usage, its timeline, the window it reads to, its analysis, its sources, and the generations it took.</summary>
    internal sealed record OverviewRead
    {
        public ClusterOverviewView? Overview { get; init; }

        /// <summary>How many warnings the cluster raised recently; null until measured.</summary>
        public int? RecentWarnings { get; init; }

        public UsageHistoryView? History { get; init; }
        public TimelineView? Timeline { get; init; }
        public DateTimeOffset To { get; init; }
        public ClusterAnalysisView? Analysis { get; init; }
        public MetricsSourcesView? Sources { get; init; }
        public long SummaryReading { get; init; }
        public long HistoryReading { get; init; }
    }

    /// <summary>
    /// The reading and drawing counters both start at 0, so the first generation handed out is 1;
    /// the empty read's guards of 0 therefore let that first read take.
    /// </summary>
    private long _readings;
    private long _drawings;
    private OverviewRead _read = new();
    private long _readAt;

    public override string Key => "overview";
    public override string Icon => "toolwindow/profiler";

    /// <summary>True until the drawing carries the overview and both its CPU and memory series.</summary>
    public override bool AwaitsItsFirstReading
    {
        get
        {
            var drawing = Shown.Value;
            // The tab is still awaiting its first reading if any one of these three is missing,
            // even when the others have already arrived.
            return drawing is not { Overview: not null, Cpu: not null, Memory: not null };
        }
    }

    /// <summary>Takes the overview, its recent warnings, and its history once.</summary>
    public Func<CancellationToken, Task<long>>? Refresh { get; set; }

    /// <summary>Renders the tab's drawing.</summary>
    public Microsoft.AspNetCore.Components.RenderFragment<ClusterOverviewDrawing>? Content { get; set; }

    /// <summary>
    /// The read is published by whole-record swaps, so a caller sees one consistent snapshot whose
    /// fields all belong together.
    /// </summary>
    public OverviewRead Read => Volatile.Read(ref _read);

    /// <summary>Reads or sets the sources alone, leaving the rest of the read as it is.</summary>
    public MetricsSourcesView? Sources
    {
        get => Read.Sources;
        // This update is not guarded by any generation, so a sources change is never refused, and
        // it keeps whatever the guarded reads have committed concurrently rather than overwriting
        // them.
        set => ImmutableInterlocked.Update(ref _read, read => read with { Sources = value });
    }

    /// <summary>How far back this tab reads the cluster's usage.</summary>
    public UsageWindow Window { get; set; }

    /// <summary>The context the tab's read fetched within, null until one completes.</summary>
    public string? ReadContext { get; set; }

    /// <summary>The cancellation a read can be stopped mid-request with.</summary>
    public CancellationTokenSource? Reading { get; set; }

    /// <summary>The cancellation the tab's background pre-fetch is stopped with, independent of
    /// <see cref="Reading"/>.</summary>
    public CancellationTokenSource? HistoryReading { get; set; }

    /// <summary>When the last read was taken, kept as UTC ticks; null until set.</summary>
    public DateTimeOffset? ReadAt
    {
        get
        {
            var ticks = Volatile.Read(ref _readAt);
            // Zero marks the unset state, since the setter writes 0 for null. Any tick count of
            // zero or below reads back as null; for example, ticks 638000000000000000 come back as
            // that instant at offset zero.
            return ticks <= 0 ? null : new DateTimeOffset(ticks, TimeSpan.Zero);
        }
        // The value is stored as UTC ticks in a long, so it can be read and written atomically
        // without a lock; the original offset is dropped.
        set => Volatile.Write(ref _readAt, value?.UtcTicks ?? 0);
    }

    /// <summary>Hands out the next read's generation: the summary and history reads share one sequence.</summary>
    public long NextReading() => Interlocked.Increment(ref _readings);

    /// <summary>Hands out the next drawing's generation, kept apart from the reading sequence.</summary>
    public long NextDrawing() => Interlocked.Increment(ref _drawings);

    /// <summary>Takes a summary read when no newer one has been taken. Returns whether THIS read took, so its
    /// caller stops before committing a chart it would otherwise overwrite with a stale one.</summary>
    public bool TakeSummary(long reading, Func<OverviewRead, OverviewRead> taken)
    {
        var took = false;
        ImmutableInterlocked.Update(ref _read, read =>
        {
            // Equal generations take, so a read that is retried under the same number still lands;
            // only a strictly newer summary blocks it. The update may run this lambda more than
            // once under contention, so took is set on every pass and the last pass decides.
            took = reading >= read.SummaryReading;
            return took ? taken(read) with { SummaryReading = reading } : read;
        });
        return took;
    }

    /// <summary>Takes a history read when no newer one has been taken: the guard apart from the summary one.</summary>
    public bool TakeHistory(long reading, Func<OverviewRead, OverviewRead> taken)
    {
        var took = false;
        ImmutableInterlocked.Update(ref _read, read =>
        {
            // The history guard is kept apart from the summary one, so a late history read is
            // never refused merely because a newer summary has landed. Both still draw their
            // numbers from the same NextReading sequence, so they compare on one scale.
            took = reading >= read.HistoryReading;
            return took ? taken(read) with { HistoryReading = reading } : read;
        });
        return took;
    }

    /// <summary>Applies a change to the read without any generation guard.</summary>
    public void Keep(Func<OverviewRead, OverviewRead> kept)
        => ImmutableInterlocked.Update(ref _read, kept);

    /// <summary>The drawing the page shows, compared by reference so every new drawing counts as a change.</summary>
    public ObservedState<ClusterOverviewDrawing> Shown { get; } = new(
        ClusterOverviewDrawing.Before(UsageWindow.OneHour, showsEvents: true, ClusterOverview.TheFirstSort),
        ReferenceEqualityComparer.Instance);

    /// <summary>The ticks the tab's pages read on, separate from <see cref="Shown"/>.</summary>
    public ObservedState<long> Ticks { get; } = new(0, null);

    /// <summary>Whether the warning markers are shown.</summary>
    public bool ShowsEvents { get; set; } = true;

    /// <summary>The names of the series the chart does not draw: the legend's toggles.</summary>
    public IReadOnlySet<string> Hidden { get; set; } = new HashSet<string>(StringComparer.Ordinal);

    /// <summary>The table header's sorted column and direction.</summary>
    public TableSort Sort { get; set; } = ClusterOverview.TheFirstSort;
}

/// <summary>The open cluster's metrics tab for one workload: its measured usage, what it needs, and what the
/// cluster holds of it. Counterpart of <see cref="OverviewTab"/>.</summary>
internal sealed class MetricsTab : ClusterTab, IHistoryTab
{
    /// <summary>The one read the workload's page feeds its chart: the metrics, the window of usage, the
    /// timeline, the recommendations, the window it reads to, its sources, and the generations it took.</summary>
    internal sealed record MetricsRead
    {
        public WorkloadMetricsView? Metrics { get; init; }
        public UsageHistoryView? History { get; init; }
        public TimelineView? Timeline { get; init; }
        public RecommendationsView? Recommendations { get; init; }
        public DateTimeOffset To { get; init; }
        public MetricsSourcesView? Sources { get; init; }
        public long MetricsReading { get; init; }
        public long HistoryReading { get; init; }
    }

    /// <summary>
    /// The reading and drawing counters both start at 0, so the first generation handed out is 1;
    /// the empty read's guards of 0 therefore let that first read take.
    /// </summary>
    private long _readings;
    private long _drawings;
    private MetricsRead _read = new();
    private long _readAt;

    /// <summary>The workload this tab is about.</summary>
    public required WorkloadReference Workload { get; init; }

    /// <summary>Unique per Kind, Namespace, and Name, so two open workloads never share a tab.</summary>
    public override string Key => TelnerixTab.OfMetrics(Workload.Kind, Workload.Namespace, Workload.Name, true).Key;

    public override string Icon => "toolwindow/profiler";

    public override bool AwaitsItsFirstReading => Shown.Value.Metrics is null;

    /// <summary>Takes the workload's metrics and its recent history once.</summary>
    public Func<CancellationToken, Task<long>>? Refresh { get; set; }

    /// <summary>Renders the tab's drawing.</summary>
    public RenderFragment<WorkloadMetricsDrawing>? Content { get; set; }

    public MetricsRead Read => Volatile.Read(ref _read);

    /// <summary>Reads or sets the sources alone, leaving the rest of the read as it is.</summary>
    public MetricsSourcesView? Sources
    {
        get => Read.Sources;
        // This update is not guarded by any generation, so a sources change is never refused, and
        // it keeps whatever the guarded reads have committed concurrently rather than overwriting
        // them.
        set => ImmutableInterlocked.Update(ref _read, read => read with { Sources = value });
    }

    /// <summary>How far back this tab reads the workload's usage.</summary>
    public UsageWindow Window { get; set; }

    /// <summary>The context the tab's read fetched within, null until one completes.</summary>
    public string? ReadContext { get; set; }

    /// <summary>The cancellation a read can be stopped mid-request with.</summary>
    public CancellationTokenSource? Reading { get; set; }

    /// <summary>The cancellation the tab's background pre-fetch is stopped with, independent of
    /// <see cref="Reading"/>.</summary>
    public CancellationTokenSource? HistoryReading { get; set; }

    /// <summary>When the last read was taken, kept as UTC ticks; null until set.</summary>
    public DateTimeOffset? ReadAt
    {
        get
        {
            var ticks = Volatile.Read(ref _readAt);
            // Zero marks the unset state, since the setter writes 0 for null. Any tick count of
            // zero or below reads back as null.
            return ticks <= 0 ? null : new DateTimeOffset(ticks, TimeSpan.Zero);
        }
        set => Volatile.Write(ref _readAt, value?.UtcTicks ?? 0);
    }

    /// <summary>Hands out the next read's generation: the metrics and history reads share one sequence.</summary>
    public long NextReading() => Interlocked.Increment(ref _readings);

    /// <summary>Hands out the next drawing's generation, kept apart from the reading sequence.</summary>
    public long NextDrawing() => Interlocked.Increment(ref _drawings);

    /// <summary>Takes a metrics read when no newer one has been taken. Returns whether THIS read took, so its
    /// caller stops before committing a chart it would otherwise overwrite with a stale one.</summary>
    public bool TakeMetrics(long reading, Func<MetricsRead, MetricsRead> taken)
    {
        var took = false;
        ImmutableInterlocked.Update(ref _read, read =>
        {
            // Equal generations take, so a read that is retried under the same number still lands;
            // only a strictly newer metrics read blocks it. The lambda may run again if another
            // writer swaps the read first, so took reflects the final attempt.
            took = reading >= read.MetricsReading;
            return took ? taken(read) with { MetricsReading = reading } : read;
        });
        return took;
    }

    /// <summary>Takes a history read when no newer one has been taken: the guard apart from the metrics one.</summary>
    public bool TakeHistory(long reading, Func<MetricsRead, MetricsRead> taken)
    {
        var took = false;
        ImmutableInterlocked.Update(ref _read, read =>
        {
            // The history guard is kept apart from the metrics guard, so the two reads can finish
            // in either order without refusing each other.
            took = reading >= read.HistoryReading;
            return took ? taken(read) with { HistoryReading = reading } : read;
        });
        return took;
    }

    /// <summary>Applies a change to the read without any generation guard.</summary>
    public void Keep(Func<MetricsRead, MetricsRead> kept)
        => ImmutableInterlocked.Update(ref _read, kept);

    /// <summary>The drawing the page shows, compared by reference so every new drawing counts as a change.</summary>
    public ObservedState<WorkloadMetricsDrawing> Shown { get; } = new(
        WorkloadMetricsDrawing.Before(UsageWindow.OneHour, showsEvents: true),
        ReferenceEqualityComparer.Instance);

    /// <summary>The ticks the tab's pages read on, separate from <see cref="Shown"/>.</summary>
    public ObservedState<long> Ticks { get; } = new(0, null);

    /// <summary>Whether the workload's pod events are shown.</summary>
    public bool ShowsEvents { get; set; } = true;

    /// <summary>The names of the series the chart does not draw: the legend's toggles.</summary>
    public IReadOnlySet<string> Hidden { get; set; } = new HashSet<string>(StringComparer.Ordinal);
}
