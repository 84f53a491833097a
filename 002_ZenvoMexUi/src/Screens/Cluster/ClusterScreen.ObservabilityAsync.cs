using Jalronor.Sdk.Application.Metrics;
using Jalronor.Sdk.Application.Operations;
using Jalronor.Sdk.Ui.Components.Shell;
using ZenvoMex.Application.Dashboards;
using ZenvoMex.Application.DesiredState;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Application.Resources;
using ZenvoMex.Application.Rbac;
using ZenvoMex.Application.Triage;
using ZenvoMex.Application.Workloads;
using ZenvoMex.Contracts.Autoscalers;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Contracts.DesiredState;
using ZenvoMex.Contracts.Events;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Contracts.Rbac;
using ZenvoMex.Contracts.ClusterOverview;
using ZenvoMex.Contracts.Treemap;
using ZenvoMex.Contracts.Workloads;
using ZenvoMex.Ui.Components;
using ZenvoMex.Ui.Components.Analysis;
using ZenvoMex.Ui.Components.Charts;
using ZenvoMex.Ui.Components.Dashboards;
using ZenvoMex.Ui.Components.Manifest;
using ZenvoMex.Ui.Components.Metrics;
using ZenvoMex.Ui.Components.Overlays;
using ZenvoMex.Ui.Components.Pods;
using ZenvoMex.Ui.Components.Rbac;
using ZenvoMex.Ui.Components.Shell;
using ZenvoMex.Ui.Components.Workloads;
using ZenvoMex.Ui.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace ZenvoMex.Ui.Screens.Cluster;

public partial class ClusterScreen
{
    /// <summary>
    /// Query the overview for a tab's own window - the two tabs ask
    /// concurrently and keep their own, so switching between them fetches
    /// nothing already had.  Each read paints before its neighbours have
    /// answered
    /// </summary>
    private async Task LoadOverviewAsync(OverviewTab tab, CancellationToken cancellationToken)
    {
        // The ticket is taken before the await, so it records the order in which reads began, not
        // the order their answers arrive.
        long ticket = tab.NextDrawing();

        // The previous drawing is passed in as it stood when asked, so the new layout can be built
        // from it.
        ClusterOverviewDrawing asked = await Dispatcher.QueryAsync(new LayOutClusterOverview
        {
            Overview = tab.Overview,
            Window = tab.Window,
            To = tab.Read.To,
            Summary = tab.Read.Summary,
            Health = tab.Read.Health,
            Desired = tab.Read.Desired,
            Resources = tab.Read.Resources,
            Scaling = tab.Read.Scaling,
            Cost = tab.Read.Cost,
            Hidden = tab.Hidden,
            ShowsEvents = tab.ShowsEvents,
            Previous = tab.Shown.Value
        }, cancellationToken);

        // An answer whose ticket is not newer than the one on screen is thrown away, so a slow
        // early read never overwrites a later one. For example, if tickets 4 and 5 are asked and 5
        // answers first, the answer for 4 is dropped.
        tab.Shown.Update(shown => ticket > shown.Ticket ? asked with { Ticket = ticket } : shown);
    }

    /// <summary>
    /// Query the metrics panel for a tab's own window, category and mode -
    /// the panel's breakdown is for THIS window, and each tab keeps its own
    /// answers
    /// </summary>
    private async Task LoadMetricsAsync(MetricsTab tab, CancellationToken cancellationToken)
    {
        // Same rule as the overview: the ticket is taken before the query, and only a newer ticket
        // may replace what is shown.
        long ticket = tab.NextDrawing();

        // The read is copied once into a local, so every field in the query comes from the same
        // read.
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

        // Keeps the newest drawing by ticket, so when answers arrive out of order the panel stays
        // on the latest read.
        tab.Shown.Update(shown => ticket > shown.Ticket ? asked with { Ticket = ticket } : shown);
    }
}
