/*
 * Lays out the metrics panel for one tab through a dispatcher query. A ticket taken before the
 * await decides whether the answer may replace what the tab already shows, so answers that arrive
 * late cannot overwrite newer ones.
 */
using Jalronor.Sdk.Ui.Components.Shell;
using ZenvoMex.Application.Dashboards;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Ui.Components;
using ZenvoMex.Ui.Components.Analysis;
using ZenvoMex.Ui.Components.Dashboards;
using ZenvoMex.Ui.Components.Metrics;
using ZenvoMex.Ui.Components.Overlays;
using ZenvoMex.Ui.Components.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace ZenvoMex.Ui.Screens.Cluster;

public partial class ClusterScreen
{
    /// <summary>
    /// Query the metrics panel for a tab's own window, category and mode -
    /// the panel's breakdown is for THIS window, and each tab keeps its own
    /// answers
    /// </summary>
    private async Task DrawMetricsAsync(MetricsTab tab, CancellationToken cancellationToken)
    {
        // The ticket is taken before any await, so it marks when this drawing started, not when it
        // finished.
        long ticket = tab.NextDrawing();

        // The read is captured once, so every field of the query comes from the same snapshot.
        MetricsTab.MetricsRead read = tab.Read;

        WorkloadMetricsDrawing asked = await Dispatcher.QueryAsync(new LayWorkloadMetrics
        {
            Workload = tab.Workload,
            Metrics = read.Metrics,
            History = read.History,
            Timeline = read.Timeline,
            Recommendations = read.Recommendations,
            Sources = read.Sources,
            Window = tab.Window,
            To = read.To,
            Hidden = tab.Hidden,
            ShowsEvents = tab.ShowsEvents,
            Previous = tab.Shown.Value
        }, cancellationToken);

        // The answer is kept only if its ticket is greater than the shown one. For example, if
        // ticket 4 is already shown and the answer for ticket 3 arrives, 3 > 4 is false and the
        // ticket-4 view stays.
        tab.Shown.Update(shown => ticket > shown.Ticket ? asked with { Ticket = ticket } : shown);
    }
}
