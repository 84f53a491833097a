using Jalronor.Sdk.Ui;
using ZenvoMex.Ui.Components.Dashboards;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Contracts.Metrics;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>One dashboard the user built, open in the workbench.</summary>
internal sealed class DashboardTab : ClusterTab, IHistoryTab
{
    /// <summary>The icon a dashboard tab shows in the strip.</summary>
    public const string TheIcon = "general/layout";

    /// <inheritdoc />
    public override string Key => ZenvoMex.Domain.Sessions.DashboardSessionTab.KeyOf(Dashboard.Id);

    /// <summary>The dashboard the tab reads.</summary>
    public required DashboardView Dashboard { get; set; }

    /// <inheritdoc />
    public override string? Icon => TheIcon;

    /// <summary>The drawing of each chart, each its own observed state: one cursor moving redraws only the charts that sound, and ticking leaves the layout's interface alone.</summary>
    public IReadOnlyDictionary<Guid, DashboardChartState> Charts =>
        Volatile.Read(ref _charts);

    /// <summary>
    /// The dictionary is only ever replaced whole and published with Volatile.Write, never changed
    /// in place, so readers always see a complete set.
    /// </summary>
    private IReadOnlyDictionary<Guid, DashboardChartState> _charts =
        new Dictionary<Guid, DashboardChartState>();

    /// <summary>Reads the charts for the window.</summary>
    public Func<CancellationToken, Task<long>>? Refresh { get; set; }

    /// <summary>What usage metrics are there to read.</summary>
    public MetricsSourcesView? Sources { get; set; }

    /// <summary>The window read from.</summary>
    public UsageWindow Window { get; set; }

    /// <summary>Which charts are switched off. Its own record, because folding it into <see cref="DashboardView" /> would tell the screen it can save.</summary>
    public IReadOnlySet<string> Hidden { get; set; } = new HashSet<string>(StringComparer.Ordinal);

    /// <summary>Whose cluster the charts read. A switch starts another read.</summary>
    public string? ReadContext { get; set; }

    /// <summary>The tab's own reactive reading: each chart draws while its part of it is unchanged, so a cursor moving or a switch flipping repaints only the charts that sound.</summary>
    public ObservedState<long> Ticks { get; } = new(0L);

    /// <summary>The read in flight, stopped when the charts read again, which can be before the earlier one spoke.</summary>
    public CancellationTokenSource? Reading { get; set; }

    /// <summary>The window last read. The end follows the clock, so the tick keeps pace.</summary>
    public DateTimeOffset? ReadAt { get; set; }

    /// <inheritdoc />
    public long NextReading() => Interlocked.Increment(ref _readings);

    /// <summary>
    /// It starts at 0, so the first NextReading returns 1.
    /// </summary>
    private long _readings;

    /// <summary>Brings the drawing to now and keeps the charts it had, which already hold what they read.</summary>
    public void Follow(DateTimeOffset now)
    {
        var before = Charts;
        // The same count with every id present means the same set of charts. Returning here also
        // keeps the Shown dictionary's identity.
        if (before.Count == Dashboard.Charts.Count
            && Dashboard.Charts.All(chart => before.ContainsKey(chart.Id)))
        {
            return;
        }
        var charts = new Dictionary<Guid, DashboardChartState>(Dashboard.Charts.Count);
        var shown = new Dictionary<Guid, ObservedState<DashboardChartDrawing>>(Dashboard.Charts.Count);
        foreach (var chart in Dashboard.Charts)
        {
            // Existing states are kept with what they read. A new chart starts with a placeholder
            // drawing ending now, over the current Window.
            var state = before.GetValueOrDefault(chart.Id)
                ?? new DashboardChartState(DashboardChartDrawing.Before(chart.Format, Window, now), now, Window);
            charts[chart.Id] = state;
            shown[chart.Id] = state.Shown;
        }
        // Charts no longer on the dashboard are dropped here.
        Volatile.Write(ref _charts, charts);
        // A new dictionary is assigned, so anything comparing Shown by identity sees the change.
        Shown = shown;
    }

    /// <summary>Each chart's state, rebuilt on each follow so a hide or a new chart always draws.</summary>
    public IReadOnlyDictionary<Guid, ObservedState<DashboardChartDrawing>> Shown { get; private set; } =
        new Dictionary<Guid, ObservedState<DashboardChartDrawing>>();
}
