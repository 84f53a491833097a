/*
 * Reads the overview, a workload's metrics and a dashboard for a tab, stores each answer on the
 * tab and redraws it. Watch clears the tab's earlier reading, records the connection's context in
 * ReadContext and starts a read without awaiting it. Each full read takes a number from
 * NextReading and passes it to the tab's Take methods. A read stops when the tab's ReadContext has
 * changed during an await or when a Take method returns false. RefreshAsync is the per-tick path:
 * it reads every part, draws once, and returns the next tick value. A change of sources is stored
 * on every history tab of that context, which is then drawn and has its history read again.
 */
using ZenvoMex.Application.Analysis;
using ZenvoMex.Application.Dashboards;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Application.Timeline;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Contracts.Timeline;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Ui.Components.Metrics;
using Microsoft.AspNetCore.Components;
using UsageWindow = ZenvoMex.Contracts.Metrics.UsageWindow;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// The tabs that read a window of history and draw it on every tick: the overview, a workload's
/// metrics and the dashboards — read on the pattern of the topology and the timeline.
/// </summary>
public sealed partial class ClusterScreen
{
    /// <summary>The kinds of resource whose usage a metrics tab reads.</summary>
    private static readonly IReadOnlySet<string> TheKindsWithMetrics = new HashSet<string>(StringComparer.Ordinal)
    {
        WorkloadReference.Deployment, WorkloadReference.StatefulSet, WorkloadReference.DaemonSet,
        WorkloadReference.ReplicaSet, WorkloadReference.Job, WorkloadReference.CronJob, WorkloadReference.Pod,
    };

    #region Reading

    private void Watch(OverviewTab tab)
    {
        // The old reading is dropped before the connection is checked, so a tab watched without a
        // connection does not keep reading.
        StopWatching(tab);
        if (Session.Connection is not { } connection)
        {
            return;
        }

        // Later reads compare their answers against ReadContext, so an answer from another context
        // is never stored.
        tab.ReadContext = connection.Context;
        ReadTheOverviewNow(tab);
    }

    private void Watch(MetricsTab tab)
    {
        // For a metrics tab this also clears ReadContext, so with no connection the tab is left
        // unwatched and ReadNowAsync returns at once.
        StopWatching(tab);
        if (Session.Connection is not { } connection)
        {
            return;
        }

        tab.ReadContext = connection.Context;
        ReadTheMetricsNow(tab);
    }

    private void Watch(DashboardTab tab)
    {
        StopWatching(tab);
        if (Session.Connection is not { } connection)
        {
            return;
        }

        tab.ReadContext = connection.Context;
        tab.Follow(Time.GetUtcNow());
        ReadTheChartsNow(tab);
    }

    /// <summary>
    /// The task is not awaited, because ReadNowAsync catches cancellation and any other exception
    /// itself.
    /// </summary>
    private void ReadTheOverviewNow(OverviewTab tab) => _ = ReadNowAsync(tab);

    private void ReadTheMetricsNow(MetricsTab tab) => _ = ReadNowAsync(tab);

    private void ReadTheChartsNow(DashboardTab tab) => _ = ReadNowAsync(tab);

    /// <summary>Reads the tab again, letting go of any reading still under way, and draws each part as it comes.</summary>
    private async Task ReadNowAsync(IHistoryTab tab)
    {
        if (tab.ReadContext is not { } context)
        {
            return;
        }

        // The tab holds a single CancellationTokenSource for its full read, so starting a new read
        // hands the previous one to LetGo first.
        LetGo(tab.Reading);
        var reading = tab.Reading = new CancellationTokenSource();

        try
        {
            // Only a cancellation of this reading's own token is swallowed; any other
            // OperationCanceledException reaches DispatchExceptionAsync.
            await ReadAsync(tab, context, eachAsItComes: true, reading.Token);
        }
        catch (OperationCanceledException) when (reading.IsCancellationRequested)
        {
            // Asked again, or left
        }
        catch (Exception exception)
        {
            await DispatchExceptionAsync(exception);
        }
    }

    /// <summary>What the tab asks on every tick: the same reading, drawn once it has answered.</summary>
    private Func<CancellationToken, Task<long>> RefreshOf(IHistoryTab tab) =>
        tab.Refresh ??= cancellation => RefreshAsync(tab, cancellation);

    /// <summary>
    /// The ??= in RefreshOf builds this delegate once per tab, so every tick calls the same
    /// instance.
    /// </summary>
    private async Task<long> RefreshAsync(IHistoryTab tab, CancellationToken cancellationToken)
    {
        if (tab.ReadContext is not { } context)
        {
            // An unwatched tab keeps its tick, so nothing is redrawn for it.
            return tab.Ticks.Value;
        }

        try
        {
            // On a tick, parts are not drawn as they come; the tab is drawn once after every part
            // has been stored.
            await ReadAsync(tab, context, eachAsItComes: false, cancellationToken);
            await DrawAsync(tab, cancellationToken);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Left
        }
        catch (Exception exception)
        {
            // Unlike ReadNowAsync, this path reports the failure through InvokeAsync onto the
            // component's dispatcher.
            await InvokeAsync(() => DispatchExceptionAsync(exception));
        }

        // The tick advances after a completed read, a reported failure or a cancellation alike;
        // for example, a tab at tick 7 returns 8.
        return tab.Ticks.Value + 1;
    }

    /// <summary>
    /// A dashboard ignores eachAsItComes because each of its charts is always drawn as it answers;
    /// any other kind of tab reads nothing.
    /// </summary>
    private Task ReadAsync(IHistoryTab tab, string context, bool eachAsItComes, CancellationToken cancellationToken) => tab switch
    {
        OverviewTab overview => ReadTheOverviewAsync(overview, context, eachAsItComes, cancellationToken),
        MetricsTab metrics => ReadTheMetricsAsync(metrics, context, eachAsItComes, cancellationToken),
        DashboardTab dashboard => ReadTheChartsAsync(dashboard, context, cancellationToken),
        _ => Task.CompletedTask,
    };

    /// <summary>The overview, its sources and its analysis, each kept as it answers, then its history.</summary>
    private async Task ReadTheOverviewAsync(OverviewTab tab, string context, bool eachAsItComes, CancellationToken cancellationToken)
    {
        // This number goes with every Take call of the read, including the history read at its
        // end.
        var reading = tab.NextReading();
        tab.ReadAt = Time.GetUtcNow();

        var overview = await Dispatcher.QueryAsync(new GetClusterOverview { Context = context }, cancellationToken);
        // Sources are queried only while the tab has none, so they are reused until
        // ChangeTheSourcesAsync replaces them.
        var sources = tab.Sources ?? await Dispatcher.QueryAsync(new GetMetricsSources { Context = context }, cancellationToken);
        // An earlier To is kept; only a summary that has none yet gets the current time.
        if (tab.ReadContext != context || !tab.TakeSummary(reading, read => read with { Overview = overview, Sources = sources, To = read.To == default ? Time.GetUtcNow() : read.To }))
        {
            return;
        }

        // The first draw happens before the analysis query, so the summary shows without waiting
        // for the slower parts.
        if (eachAsItComes)
        {
            await DrawAsync(tab, cancellationToken);
        }

        var analysis = await Dispatcher.QueryAsync(new AnalyzeCluster { Context = context, Namespace = Session.Namespace }, cancellationToken);
        if (tab.ReadContext != context || !tab.TakeSummary(reading, read => read with { Analysis = analysis }))
        {
            return;
        }

        await ReadTheHistoryAsync(tab, context, reading, eachAsItComes, cancellationToken);
    }

    /// <summary>The cluster's usage over the window and the warnings raised in it.</summary>
    private async Task ReadTheHistoryAsync(OverviewTab tab, string context, long reading, bool eachAsItComes, CancellationToken cancellationToken)
    {
        // One instant serves as the timeline's To, the window's start and the stored To, so they
        // agree; with a one-hour span and now at 12:00, the warnings come from 11:00 to 12:00.
        var to = Time.GetUtcNow();
        var window = tab.Window;
        var history = await Dispatcher.QueryAsync(new GetUsageHistory { Context = context, Window = window }, cancellationToken);
        var warnings = await Dispatcher.QueryAsync(new GetTimeline
        {
            Context = context,
            Namespace = Session.Namespace,
            From = to - ClusterOverview.SpanOf(window),
            To = to,
            Severities = [TimelineSeverity.Warning, TimelineSeverity.Error],
        }, cancellationToken);

        // RecentWarnings counts only what the query returned, which was limited to the Warning and
        // Error severities.
        if (tab.ReadContext == context
            && tab.TakeHistory(reading, read => read with { History = history, Timeline = warnings, To = to, RecentWarnings = warnings.Entries.Count })
            && eachAsItComes)
        {
            await DrawAsync(tab, cancellationToken);
        }
    }

    /// <summary>The workload's metrics and sources, then its history, marks and recommendations.</summary>
    private async Task ReadTheMetricsAsync(MetricsTab tab, string context, bool eachAsItComes, CancellationToken cancellationToken)
    {
        var reading = tab.NextReading();
        tab.ReadAt = Time.GetUtcNow();

        var metrics = await Dispatcher.QueryAsync(new GetWorkloadMetrics { Context = context, Workload = tab.Workload }, cancellationToken);
        var sources = tab.Sources ?? await Dispatcher.QueryAsync(new GetMetricsSources { Context = context }, cancellationToken);
        // Unlike the overview, To is always moved to now when fresh metrics are taken.
        if (tab.ReadContext != context || !tab.TakeMetrics(reading, read => read with { Metrics = metrics, Sources = sources, To = Time.GetUtcNow() }))
        {
            return;
        }

        if (eachAsItComes)
        {
            await DrawAsync(tab, cancellationToken);
        }

        // Note the argument order: eachAsItComes comes before the reading number here.
        await ReadTheMetricsHistoryAsync(tab, context, eachAsItComes, reading, cancellationToken);
    }

    /// <summary>Every chart of the dashboard read over the tab's window; each is drawn as it answers.</summary>
    private async Task ReadTheChartsAsync(DashboardTab tab, string context, CancellationToken cancellationToken)
    {
        // All charts of this reading share one to, so each chart's stored read carries the same
        // instant.
        var to = Time.GetUtcNow();
        var reading = tab.NextReading();
        tab.ReadAt = to;
        tab.Follow(to);
        tab.Sources ??= await Dispatcher.QueryAsync(new GetMetricsSources { Context = context }, cancellationToken);
        // The board's source chooser and banner read the tab's sources, which no chart's drawing carries.
        Draw(tab);

        // Charts are queried in parallel; a chart whose id has no entry in tab.Charts is skipped
        // and not queried.
        await Task.WhenAll(tab.Dashboard.Charts.Select(async chart =>
        {
            if (!tab.Charts.TryGetValue(chart.Id, out var state))
            {
                return;
            }

            var read = await Dispatcher.QueryAsync(new QueryDashboardChart
            {
                Context = context,
                Query = chart.Query,
                Legend = chart.Legend,
                Window = tab.Window,
            }, cancellationToken);

            // A chart is drawn only if the context is unchanged and its state accepts this read.
            if (tab.ReadContext == context && state.Take(new DashboardChartState.ChartRead(read, to, tab.Window, reading)))
            {
                await DrawDashboardChartAsync(state, chart, tab, cancellationToken);
            }
        }));
    }

    /// <summary>A new history window read: the overview's and the workload's history, or every chart.</summary>
    private async Task ReadTheHistoryNowAsync(IHistoryTab tab)
    {
        // A dashboard has no separate history read, so its whole read is redone and its main
        // reading is replaced.
        if (tab is DashboardTab dashboard)
        {
            await ReadNowAsync(dashboard);
            return;
        }

        if (tab.ReadContext is not { } context)
        {
            return;
        }

        var history = tab switch
        {
            OverviewTab overview => overview.HistoryReading,
            MetricsTab metrics => metrics.HistoryReading,
            _ => null,
        };
        // Only the previous history read is let go; a full read still under way in tab.Reading
        // keeps running.
        LetGo(history);
        var reading = new CancellationTokenSource();

        try
        {
            // A history tab of any other kind reads nothing here.
            switch (tab)
            {
                case OverviewTab overview:
                    overview.HistoryReading = reading;
                    // The history read takes a fresh reading number instead of the one its full
                    // read used.
                    await ReadTheHistoryAsync(overview, context, overview.NextReading(), eachAsItComes: true, reading.Token);
                    break;
                case MetricsTab metrics:
                    metrics.HistoryReading = reading;
                    await ReadTheMetricsHistoryAsync(metrics, context, eachAsItComes: true, metrics.NextReading(), reading.Token);
                    break;
            }
        }
        catch (OperationCanceledException) when (reading.IsCancellationRequested)
        {
            // Asked again, or left
        }
        catch (Exception exception)
        {
            await DispatchExceptionAsync(exception);
        }
    }

    /// <summary>
    /// A metrics tab holds two readings, the full one and the history one, and both are let go.
    /// </summary>
    private static void StopWatching(MetricsTab tab)
    {
        LetGo(tab.Reading);
        tab.Reading = null;
        LetGo(tab.HistoryReading);
        tab.HistoryReading = null;
        tab.ReadContext = null;
        tab.ReadAt = null;
    }

    /// <summary>
    /// A dashboard holds only its full reading.
    /// </summary>
    private static void StopWatching(DashboardTab tab)
    {
        LetGo(tab.Reading);
        tab.Reading = null;
        tab.ReadContext = null;
        tab.ReadAt = null;
    }

    #endregion

    #region Drawing

    private Task DrawAsync(OverviewTab tab, CancellationToken cancellationToken) => DrawOverviewAsync(tab, cancellationToken);

    private Task DrawAsync(MetricsTab tab, CancellationToken cancellationToken) => DrawMetricsAsync(tab, cancellationToken);

    private Task DrawAsync(TopologyTab tab, CancellationToken cancellationToken) => DrawTopologyAsync(tab, cancellationToken);

    private Task DrawAsync(TimelineTab tab, CancellationToken cancellationToken) => DrawTimelineAsync(tab, cancellationToken);

    /// <summary>Every chart of the dashboard drawn again from what it read.</summary>
    private Task DrawAsync(DashboardTab tab, CancellationToken cancellationToken) =>
        Task.WhenAll(tab.Dashboard.Charts
            .Where(chart => tab.Charts.ContainsKey(chart.Id))
            .Select(chart => DrawDashboardChartAsync(tab.Charts[chart.Id], chart, tab, cancellationToken)));

    /// <summary>
    /// Chooses the drawing by kind of tab; any other history tab draws nothing.
    /// </summary>
    private Task DrawAsync(IHistoryTab tab, CancellationToken cancellationToken) => tab switch
    {
        OverviewTab overview => DrawAsync(overview, cancellationToken),
        MetricsTab metrics => DrawAsync(metrics, cancellationToken),
        DashboardTab dashboard => DrawAsync(dashboard, cancellationToken),
        _ => Task.CompletedTask,
    };

    /// <summary>Draws again, reporting a failure rather than throwing it.</summary>
    private async Task DrawNowAsync(IHistoryTab tab)
    {
        try
        {
            // Drawing uses the screen's leaving token, so leaving the screen cancels a draw in
            // progress.
            await DrawAsync(tab, _leaving.Token);
        }
        catch (OperationCanceledException) when (_leaving.IsCancellationRequested)
        {
            // Left
        }
        catch (Exception exception)
        {
            await DispatchExceptionAsync(exception);
        }
    }

    #endregion

    #region Choosing

    /// <summary>The dashboard read over another window.</summary>
    private Task ChooseTheWindow(DashboardTab tab, UsageWindow window)
    {
        // The window is set before reading because ReadTheChartsAsync reads tab.Window for every
        // chart.
        tab.Window = window;
        return ReadNowAsync(tab);
    }

    private Task ShowTheEventsAsync(MetricsTab tab, bool shows)
    {
        // Showing events changes only the drawing, so the tab is redrawn and not read again.
        tab.ShowsEvents = shows;
        KeepTheSession();
        return DrawNowAsync(tab);
    }

    /// <summary>Another usage source chosen for the cluster.</summary>
    private Task ChooseTheSourceAsync(IHistoryTab tab, MetricsSourceView source) =>
        ChangeTheSourcesAsync(tab.ReadContext,
            context => Dispatcher.SendAsync(new ChooseMetricsSource { Context = context, Source = source }));

    /// <summary>Sends a change of the cluster's usage sources, then reads every history tab of the cluster again with them.</summary>
    private async Task ChangeTheSourcesAsync(string? context, Func<string, Task<MetricsSourcesView>> change)
    {
        // A tab without a ReadContext sends no change at all.
        if (context is null)
        {
            return;
        }

        var sources = await change(context);
        // ToList takes a copy, because the awaits in the loop let the open tabs change before the
        // loop ends.
        foreach (var tab in Tabs.OfType<IHistoryTab>().Where(tab => tab.ReadContext == context).ToList())
        {
            switch (tab)
            {
                case OverviewTab overview: overview.Sources = sources; break;
                case MetricsTab metrics: metrics.Sources = sources; break;
                case DashboardTab dashboard: dashboard.Sources = sources; break;
            }

            // Each tab is drawn with the new sources first, then its history is read again; tabs
            // are handled one after another.
            await DrawNowAsync(tab);
            await ReadTheHistoryNowAsync(tab);
        }
    }

    #endregion

    #region Opening

    /// <summary>A workload's metrics: the tab open for it, else a new one read at once.</summary>
    private void OpenMetrics(ResourceKindView kind, string? @namespace, string name)
    {
        // A resource with no namespace, or of a kind outside the set, opens no metrics tab.
        if (@namespace is null || !TheKindsWithMetrics.Contains(kind.ManifestKind))
        {
            return;
        }

        var workload = new WorkloadReference { Kind = kind.ManifestKind, Namespace = @namespace, Name = name };
        // If an open tab's Workload compares equal, that tab is selected and no second tab is
        // opened.
        if (Tabs.OfType<MetricsTab>().FirstOrDefault(tab => tab.Workload == workload) is { } open)
        {
            SelectTab(open);
            return;
        }

        // The new tab is opened in the editor and watched at once, so its first read starts
        // without waiting for a tick.
        var opened = new MetricsTab { Kind = kind, Names = this, Workload = workload };
        _editor.Open(opened);
        Watch(opened);
    }

    /// <summary>The row action opening a workload's metrics; none for kinds without usage.</summary>
    private EventCallback<ResourceSummaryView> MetricsOf(ResourceTab tab) =>
        !TheKindsWithMetrics.Contains(tab.Kind.ManifestKind)
            ? default
            : EventCallback.Factory.Create<ResourceSummaryView>(this, row => OpenMetrics(tab.Kind, row.Namespace, row.Name));

    /// <summary>The editor's metrics action; none for a new manifest or a kind without usage.</summary>
    private EventCallback MetricsOf(ManifestTab tab) =>
        tab.IsNew || !TheKindsWithMetrics.Contains(tab.Kind.ManifestKind)
            ? default
            : EventCallback.Factory.Create(this, () => OpenMetrics(tab.Kind, tab.Namespace, tab.Name));

    /// <summary>
    /// The manifest opened is the one named by the tab's Workload, using the kind the tab was
    /// opened with.
    /// </summary>
    private void OpenTheManifest(MetricsTab tab) => OpenManifest(tab.Kind, tab.Workload.Namespace, tab.Workload.Name);

    #endregion
}
