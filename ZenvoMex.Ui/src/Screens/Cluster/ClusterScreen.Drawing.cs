/*
 * Turns each cluster tab's loaded data into a drawing by sending a layout query through the
 * dispatcher, then stores the result on the tab. Each draw method takes a ticket before its await
 * and stores its drawing only if the tab is not already showing one with a higher ticket, so a
 * slow earlier layout cannot replace a later one. The metrics history reader fetches usage
 * history, then timeline marks, then recommendations, in that order. After each fetch it checks
 * that the context is unchanged and the tab accepted the result, and it can redraw after each
 * piece.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Dispatching;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Application.Recommendations;
using ZenvoMex.Application.Timeline;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Recommendations;
using ZenvoMex.Contracts.Timeline;
using ZenvoMex.Ui.Components.Dashboards;
using ZenvoMex.Ui.Components.Metrics;
using ZenvoMex.Ui.Components.Timeline;
using ZenvoMex.Ui.Components.Topology;
using Microsoft.AspNetCore.Components;

namespace ZenvoMex.Ui.Screens.Cluster;

public sealed partial class ClusterScreen : ComponentBase, IAsyncDisposable, IClusterTabNames, IHandleEvent
{
    private async Task DrawOverviewAsync(OverviewTab tab, CancellationToken cancellationToken)
    {
        // The ticket is taken before the await, so tickets follow the order in which drawings were
        // started, not the order in which they finish.
        var ticket = tab.NextDrawing();
        OverviewTab.OverviewRead read = tab.Read;

        // The tab's last shown drawing goes in as Previous, so the layout can build on what is
        // already on screen.
        ClusterOverviewDrawing drawing = await Dispatcher.QueryAsync(new LayClusterOverview
        {
            Overview = read.Overview,
            History = read.History,
            Timeline = read.Timeline,
            RecentWarnings = read.RecentWarnings,
            Analysis = read.Analysis,
            Sources = read.Sources,
            Window = tab.Window,
            To = read.To,
            Hidden = tab.Hidden,
            ShowsEvents = tab.ShowsEvents,
            Sort = tab.Sort,
            Previous = tab.Shown.Value
        }, cancellationToken);

        ClusterOverviewDrawing asked = drawing with { Ticket = ticket };
        // Suppose drawings 3 and 4 are started and 4 is stored first. When 3 finishes, the shown
        // ticket 4 is greater than 3, so 4 stays.
        tab.Shown.Update(shown => shown is not null && shown.Ticket > ticket ? shown : asked);
    }

    private async Task ReadTheMetricsHistoryAsync(MetricsTab tab, string context, bool eachAsItComes, long reading, CancellationToken cancellationToken)
    {
        WorkloadMetricsView? metrics = tab.Read.Metrics;
        if (metrics is not { Containers: { Count: > 0 } })
        {
            // There is nothing to plot, so the history is never asked for.
            return;
        }

        // The time is taken before the history query, so the timeline window ends at the moment
        // the history was asked for.
        DateTimeOffset asked = Time.GetUtcNow();
        UsageWindow window = tab.Window;
        // One series key is asked for per container, in container order.
        UsageHistoryView history = await Dispatcher.QueryAsync(new GetUsageHistory
        {
            Context = context,
            Series = new List<string>(metrics.Containers.Select(container => container.SeriesKey)),
            Window = window
        }, cancellationToken);

        // If the context changed during the await, or TakeHistory returns false for this reading,
        // the method stops and the timeline and recommendations are never queried.
        if (tab.ReadContext != context || !tab.TakeHistory(reading, read => read with { History = history }))
        {
            return;
        }

        // Without eachAsItComes this method draws nothing itself and only updates the tab's read.
        if (eachAsItComes)
        {
            await DrawAsync(tab, cancellationToken);
        }

        // For a window whose span is one hour, asked at time t, marks run from t minus one hour to
        // t for this single workload.
        TimelineView marks = await Dispatcher.QueryAsync(new GetTimeline
        {
            Context = context,
            From = asked - ClusterOverview.SpanOf(window),
            To = asked,
            Resources = new List<TimelineResourceView>
            {
                new TimelineResourceView { Kind = tab.Workload.Kind, Namespace = tab.Workload.Namespace, Name = tab.Workload.Name }
            },
            Kinds = TheKindsMarkedOnAWorkload
        }, cancellationToken);

        if (tab.ReadContext != context || !tab.TakeHistory(reading, read => read with { Timeline = marks }))
        {
            return;
        }

        if (eachAsItComes)
        {
            await DrawAsync(tab, cancellationToken);
        }

        RecommendationsView recommendations = await Dispatcher.QueryAsync(new GetRecommendations
        {
            Context = context,
            Workload = tab.Workload
        }, cancellationToken);

        // This is the last step, so a rejected result simply ends the method.
        if (tab.ReadContext == context && tab.TakeHistory(reading, read => read with { Recommendations = recommendations }) && eachAsItComes)
        {
            await DrawAsync(tab, cancellationToken);
        }
    }

    private async Task DrawTopologyAsync(TopologyTab tab, CancellationToken cancellationToken)
    {
        // Same ticket scheme as the overview, but the result is stored through tab.Draw.
        var ticket = tab.NextDrawing();
        TopologyTab.TopologyRead read = tab.Read;

        ClusterTopologyDrawing drawing = await Dispatcher.QueryAsync(new LayClusterTopology
        {
            Topology = read.Topology,
            Analysis = read.Analysis,
            Usage = read.Usage,
            Recommendations = read.Recommendations,
            Options = tab.Options,
            Direction = tab.Direction,
            Focus = tab.Focus,
            Selected = tab.Selected,
            Previous = tab.Latest
        }, cancellationToken);

        // Selected is read after the await, so a selection made during the layout is kept and the
        // focused node is used only when nothing is selected.
        if (tab.Selected is null)
        {
            tab.Selected = drawing.Focused;
        }

        // The stored drawing carries the tab's current selection, not necessarily the one the
        // layout was given.
        ClusterTopologyDrawing asked = drawing with { Ticket = ticket, Selected = tab.Selected };
        tab.Draw(shown => shown is not null && shown.Ticket > ticket ? shown : asked);
    }

    private async Task DrawTimelineAsync(TimelineTab tab, CancellationToken cancellationToken)
    {
        var ticket = tab.NextDrawing();
        TimelineTab.TimelineRead read = tab.Read;

        // The point to bring back into view once it is loaded, and the mark it was set against, so a newer point can take its place.
        DateTimeOffset? pick = read.Timeline is not null ? tab.Pick : null;
        // Because of this, a pick made before the timeline has loaded stays on the tab for a later
        // drawing.
        string? pickKey = read.Timeline is not null ? tab.PickKey : null;

        ClusterTimelineDrawing drawing = await Dispatcher.QueryAsync(new LayClusterTimeline
        {
            Timeline = read.Timeline,
            Any = read.Any,
            Window = tab.Window,
            Following = tab.Following,
            To = read.Timeline is not null ? read.To : EndOf(tab),
            Now = read.Timeline is not null ? read.Now : null,
            Filters = tab.Filters,
            Sort = tab.Sort,
            Selected = tab.Selected,
            Pick = pick,
            PickKey = pickKey,
            Focus = tab.Focus,
            Previous = tab.Latest
        }, cancellationToken);

        // Only take the selection the drawing settled on, when this point was the one atteched the load.
        if (pick is not null && tab.Pick == pick)
        {
            // A pick set while the layout was running changes tab.Pick, so this block is skipped
            // and the newer pick is kept for the next drawing.
            tab.Pick = null;
            tab.PickKey = null;
            tab.Selected = drawing.Selected;
        }

        // As with topology, the stored drawing takes the tab's selection as it stands after this
        // point.
        ClusterTimelineDrawing asked = drawing with { Ticket = ticket, Selected = tab.Selected };
        tab.Draw(shown => shown is not null && shown.Ticket > ticket ? shown : asked);
    }

    private async Task DrawDashboardChartAsync(DashboardChartState state, ZenvoMex.Contracts.Dashboards.DashboardChartView chart, DashboardTab tab, CancellationToken cancellationToken)
    {
        // Tickets and the shown drawing belong to this chart's state, so each chart on a dashboard
        // is guarded separately.
        var ticket = state.NextDrawing();
        DashboardChartState.ChartRead read = state.Read;

        // Hidden and the NoPrometheus flag come from the dashboard tab and are shared by all its
        // charts, while the read, window and end come from this chart's state.
        DashboardChartDrawing drawing = await Dispatcher.QueryAsync(new LayDashboardChart
        {
            Chart = chart,
            Read = read.Read,
            Window = read.Window,
            To = read.To,
            Hidden = tab.Hidden,
            NoPrometheus = DashboardBoard.HasNoPrometheus(tab.Sources)
        }, cancellationToken);

        DashboardChartDrawing asked = drawing with { Ticket = ticket };
        // An older chart drawing that finishes late leaves the newer one shown.
        state.Shown.Update(shown => shown is not null && shown.Ticket > ticket ? shown : asked);
    }
}
