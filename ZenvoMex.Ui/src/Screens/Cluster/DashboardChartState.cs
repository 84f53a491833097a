using System.Collections.Immutable;
using Jalronor.Sdk.Ui;
using ZenvoMex.Ui.Components.Dashboards;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Contracts.Metrics;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>The state of one chart.</summary>
internal sealed class DashboardChartState
{
    public DashboardChartState(DashboardChartDrawing drawing, DateTimeOffset to, UsageWindow window)
    {
        // Reference equality makes every new drawing object count as a change, even one equal by
        // value.
        Shown = new ObservedState<DashboardChartDrawing>(drawing, System.Collections.Generic.ReferenceEqualityComparer.Instance);
        // It starts with no read at reading 0, so the first reading numbered 0 or higher replaces
        // it.
        _read = new ChartRead(null, to, window, 0);
    }

    /// <summary>The chart, as the drawing holds it.</summary>
    public ObservedState<DashboardChartDrawing> Shown { get; }

    private ChartRead _read;

    private long _drawings;

    /// <summary>What the chart last read, as the tab's reactive reading sees it: the window and the horizon move with their own clocks.</summary>
    public ChartRead Read => Volatile.Read(ref _read);

    /// <summary>Gives back the chart's next change.</summary>
    public long NextDrawing() => Interlocked.Increment(ref _drawings);

    /// <summary>Gives the chart a reading and reports whether it still belongs to the window.</summary>
    public bool Take(ChartRead read)
    {
        ArgumentNullException.ThrowIfNull(read);
        var took = false;
        ImmutableInterlocked.Update(ref _read, known =>
        {
            // An equal number is accepted and an older one is refused, so a slow earlier read
            // cannot overwrite a newer one. The update may retry, and took is reassigned each
            // time, so the last attempt decides.
            took = read.Reading >= known.Reading;
            return took ? read : known;
        });
        return took;
    }

    /// <summary>The chart as last read.</summary>
    internal sealed record ChartRead(DashboardChartReadView? Read, DateTimeOffset To, UsageWindow Window, long Reading);
}
