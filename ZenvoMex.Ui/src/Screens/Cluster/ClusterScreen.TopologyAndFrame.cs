using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Desktop.Ui.Components.Editor;
using Jalronor.Sdk.Desktop.Ui.Screens.App;
using Jalronor.Sdk.Desktop.Ui.Screens.MainWindow;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Graphs;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using ZenvoMex.Application.Analysis;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Application.Recommendations;
using ZenvoMex.Application.Topology;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Topology;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Ui.Components.Analysis;
using ZenvoMex.Ui.Components.Tables;
using ZenvoMex.Ui.Components.Topology;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZenvoMex.Ui.Screens.Cluster;

public sealed partial class ClusterScreen : ComponentBase, IAsyncDisposable, IClusterTabNames
{
    private void Watch(TopologyTab tab)
    {
        // Watching again first cancels any reading in flight and clears the read context, so
        // nothing from the previous connection is kept into this one.
        StopWatching(tab);

        var connection = Session.Connection;
        if (connection is null)
        {
            return;
        }

        tab.ReadContext = connection.Context;

        // A placeholder drawing is shown only when nothing has been read yet; a tab watched again
        // keeps its last picture until the new answer arrives.
        if (tab.Latest.Of is null)
        {
            tab.Draw(_ => ClusterTopologyDrawing.Before(tab.Options, tab.Direction));
        }

        ReadTheTopologyNow(tab);
    }

    private void ReadTheTopologyNow(TopologyTab tab, bool again = false) => _ = ReadTheTopologyNowAsync(tab, again);

    private async Task ReadTheTopologyNowAsync(TopologyTab tab, bool again = false)
    {
        var context = tab.ReadContext;
        if (context is null)
        {
            return;
        }

        // The previous reading is cancelled before the new source replaces it, so only one reading
        // per tab runs at a time; its OperationCanceledException is swallowed below by checking
        // its own source, not the new one.
        LetGo(tab.Reading);
        var reading = tab.Reading = new CancellationTokenSource();
        var cancellationToken = reading.Token;

        try
        {
            // The token is taken from the local source rather than tab.Reading, which a later call
            // may already have replaced.
            await ReadTheTopologyAsync(tab, context, again, eachAsItComes: true, cancellationToken);
        }
        catch (OperationCanceledException) when (reading.IsCancellationRequested)
        {
            // Asked again — the new answer takes over
        }
        catch (Exception exception)
        {
            tab.FailTheReading();
            await DispatchExceptionAsync(exception);
        }
    }

    /// <summary>What the tab asks every so often — the same question as the first reading, asked again and drawn once it has answered.</summary>
    private Func<CancellationToken, Task<long>> RefreshOf(TopologyTab tab) =>
        tab.Refresh ??= cancellation => RefreshAsync(tab, cancellation);

    private async Task<long> RefreshAsync(TopologyTab tab, CancellationToken cancellationToken)
    {
        var context = tab.ReadContext;
        if (context is null)
        {
            return 0;
        }

        try
        {
            try
            {
                await ReadTheTopologyAsync(tab, context, again: false, eachAsItComes: false, cancellationToken);
            }
            finally
            {
                // A cancelled refresh draws nothing, since the tab is being left or read again and
                // a drawing now would show a half-kept answer.
                if (!cancellationToken.IsCancellationRequested)
                {
                    // Drawn even where the asking failed — the parts before it still answered what they could
                    await DrawAsync(tab, cancellationToken);
                }
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Left — nothing a fresh reading should still do
        }
        catch (Exception exception)
        {
            tab.FailTheReading();
            // A refresh runs off the component's dispatcher, so the exception is handed back
            // through InvokeAsync before it is dispatched.
            await InvokeAsync(() => DispatchExceptionAsync(exception));
        }

        return 0;
    }

    /// <summary>What the passing of time does to the pictures that are open — asked again where the last answer is old and the picture is the one on screen.</summary>
    private void ReadTheTopologyDue()
    {
        // A picture is read again once its last reading started at least one usage interval ago;
        // with an interval of 30 seconds, one read at 12:00:00 is due from 12:00:30.
        var due = Time.GetUtcNow() - UsageInterval;

        foreach (var tab in Tabs)
        {
            if (tab is TopologyTab topology
                && topology.ReadContext is not null
                && topology.ReadAt is { } readAt
                && readAt <= due
                && IsSelected(topology))
            {
                ReadTheTopologyNow(topology);
            }
        }
    }

    /// <summary>What choosing a namespace in the tree does to the pictures that are open — each one that names no resource is asked again where the space switched away from what it showed.</summary>
    private void FollowTheNamespaceInTheTopology()
    {
        // Tabs focused on one resource are left as they are; their reading does not follow the
        // tree's namespace.
        foreach (var tab in Tabs.OfType<TopologyTab>().Where(tab => tab.Focus is null && tab.ReadContext is not null))
        {
            // Ordinal comparison, so a namespace differing only in case counts as a switch.
            if (string.Equals(tab.ReadNamespace, Session.Namespace, StringComparison.Ordinal))
            {
                continue;
            }

            // The selection is cleared because the node it named may not exist in the new
            // namespace.
            tab.Selected = null;
            ReadTheTopologyNow(tab);
        }
    }

    /// <summary>What asking the service for the topology does: the topology, the analysis and the usage, each kept as it answers, then the recommendations for the picked workload.</summary>
    private async Task ReadTheTopologyAsync(TopologyTab tab, string context, bool again, bool eachAsItComes, CancellationToken cancellationToken)
    {
        // The reading number is taken before any awaiting, so a reading started later always
        // carries a higher number and wins when both answers are kept.
        var reading = tab.NextReading();
        var space = SpaceOf(tab);
        // The namespace and time are recorded before the asking, so the due check and the
        // namespace follow see this reading as started even while it is still waiting.
        tab.ReadNamespace = space;
        tab.ReadAt = Time.GetUtcNow();

        var topology = await Dispatcher.QueryAsync(
            new GetTopology
            {
                Context = context,
                Namespace = space,
                Options = tab.Options,
                Focus = tab.Focus,
                Again = again
            },
            cancellationToken);

        // Each answer is kept only through KeepAsync; a false return means this reading is no
        // longer the tab's latest, so the later questions are not asked and nothing stale is drawn
        // over a newer answer.
        if (!await tab.KeepAsync(read => read with { Topology = topology, Reading = reading }))
        {
            return;
        }

        var analysis = await Dispatcher.QueryAsync(
            new AnalyzeCluster { Context = context, Namespace = space },
            cancellationToken);

        if (!await tab.KeepAsync(read => read with { Analysis = analysis }))
        {
            return;
        }

        var usage = await Dispatcher.QueryAsync(
            new ReadResourceUsage { Context = context, Namespace = space },
            cancellationToken);

        if (!await tab.KeepAsync(read => read with { Usage = usage }))
        {
            return;
        }

        // In a refresh eachAsItComes is false and the drawing is left to the finally in
        // RefreshAsync, so the picture is drawn once per tick rather than twice.
        if (await ReadTheRecommendationsAsync(tab, context, cancellationToken) && eachAsItComes)
        {
            await DrawAsync(tab, cancellationToken);
        }
    }

    /// <summary>What asking the numbers for the workload picked in the topology does — left behind for a picture with nothing picked or a resource that is not a workload.</summary>
    private async Task<bool> ReadTheRecommendationsAsync(TopologyTab tab, string context, CancellationToken cancellationToken)
    {
        var workload = WorkloadOf(tab);
        if (workload is null)
        {
            // With nothing to ask, the recommendations are cleared and the caller still draws what it read.
            tab.Keep(read => read with { Recommendations = null });
            return true;
        }

        var recommendations = await Dispatcher.QueryAsync(
            new GetRecommendations { Context = context, Workload = workload },
            cancellationToken);

        // Another asking won or the cluster left while it was being answered
        if (tab.ReadContext != context || WorkloadOf(tab) != workload)
        {
            return false;
        }

        tab.Keep(read => read with { Recommendations = recommendations });
        return true;
    }

    /// <summary>The workload in the detail panel — where one is pictured — or none.</summary>
    private static WorkloadReference? WorkloadOf(TopologyTab tab)
    {
        // Only the kinds listed below count as workloads, and a resource without a namespace
        // yields none.
        var target = tab.Latest.DetailOf(tab.Selected)?.Target;
        if (target?.Namespace is not { } space
            || target.Kind is not ("Deployment" or "StatefulSet" or "DaemonSet" or "CronJob"))
        {
            return null;
        }

        return new WorkloadReference { Kind = target.Kind, Namespace = space, Name = target.Name };
    }

    private async Task DrawNowAsync(TopologyTab tab)
    {
        try
        {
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

    /// <summary>What choosing a node in the picture does — who is chosen, and the recommendations for the workload picked when there is one.</summary>
    private async Task SelectInTheTopologyAsync(TopologyTab tab, string id)
    {
        tab.Selected = id;
        // The selection is drawn at once from the read answer, before the recommendations for it
        // come back.
        tab.Draw(read => read with { Selected = id });

        var context = tab.ReadContext;
        if (context is null)
        {
            return;
        }

        try
        {
            if (await ReadTheRecommendationsAsync(tab, context, _leaving.Token))
            {
                await DrawAsync(tab, _leaving.Token);
            }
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

    /// <summary>What turning a type of information on or off in a tab's picture does — the choice is kept and the picture asked again.</summary>
    private Task ShowInTheTopologyAsync(TopologyTab tab, TopologyOptions options)
    {
        tab.Options = options;

        // Kept where the choice lands, not where the asking after it lands — leaving in the same breath must not lose it
        KeepTheSession();

        return ReadTheTopologyNowAsync(tab);
    }

    /// <summary>What switching a picture between top-down and left-to-right does — it is kept and redrawn at once; nothing is asked again.</summary>
    private Task LayTheTopologyAsync(TopologyTab tab, GraphDirection direction)
    {
        tab.Direction = direction;

        // The session is kept before the redraw, for the same reason as in ShowInTheTopologyAsync.
        KeepTheSession();

        // Only the layout changes, so the picture is redrawn from what was already read rather
        // than read again.
        return DrawNowAsync(tab);
    }

    private void OpenTheManifestOf(TopologyResourceView resource) =>
        OpenManifest(KindOfTopology(resource), resource.Namespace, resource.Name);

    private void OpenTheMetricsOf(TopologyResourceView resource) =>
        OpenMetrics(KindOfTopology(resource), resource.Namespace, resource.Name);

    private void OpenTheLogOf(TopologyResourceView resource)
    {
        // A resource without a namespace has no log to open.
        if (resource.Namespace is not { } space)
        {
            return;
        }

        // A pod opens its own log with no container named; any other kind opens the logs of the
        // workload.
        if (resource.Kind == "Pod")
        {
            OpenLogsOf(space, resource.Name, container: null, previous: false);
        }
        else
        {
            OpenWorkloadLogs(KindOfTopology(resource), space, resource.Name);
        }
    }

    /// <summary>What choosing a card of the analysis list does: a filter on another section is lifted, every section is opened, the card is chosen and the analysis shown.</summary>
    private async Task RevealTheFindingAsync(FindingView finding)
    {
        // The category filter is lifted only where it would hide the chosen finding.
        if (FindingsCategory is { } category && category != finding.Category)
        {
            await ShowFindingsOfAsync(null);
        }

        // A fresh empty set opens every section so the chosen card is in view.
        _findingsCollapsed = new HashSet<string>(StringComparer.Ordinal);
        _findingSelected = ClusterFindings.KeyOfTheLeaf(finding);

        OpenTheAnalysis();
    }

    /// <summary>
    /// Clearing ReadAt keeps ReadTheTopologyDue from choosing this tab, and clearing ReadContext
    /// makes any reading or refresh left over return at once.
    /// </summary>
    private static void StopWatching(TopologyTab tab)
    {
        LetGo(tab.Reading);
        tab.Reading = null;
        tab.ReadContext = null;
        tab.ReadAt = null;
    }

    private Task InstallTheMetricsServerAsync() =>
        Dispatcher.SendAsync(new OpenExternalLink(MetricsServerGuide), _leaving.Token);

    private static UsageColumns UsageColumnsOf(ResourceTab tab) => tab.Kind.Name switch
    {
        ThePods => UsageColumns.Pods,
        TheNodes => UsageColumns.Nodes,
        _ => UsageColumns.None
    };

    /// <summary>Asks for the usage the tab is showing now, where it shows usage columns.</summary>
    private void MeasureFromNow(ResourceTab tab)
    {
        // Lists other than pods and nodes have no usage columns and are never measured.
        if (UsageColumnsOf(tab) != UsageColumns.None && tab.Shown)
        {
            _ = ReadTheUsageAsync(tab);
        }
    }

    /// <summary>Whether the tab's usage is old enough to be asked for again.</summary>
    private bool IsTheUsageDue(ResourceTab tab) =>
        UsageColumnsOf(tab) != UsageColumns.None
        && (tab.UsageAskedAt is not { } from || from <= Time.GetUtcNow() - UsageInterval);

    /// <summary>What the tab asks on every tick of the interval: the usage asked again where the list is in view.</summary>
    private async Task<long> RefreshTheUsageAsync(ResourceTab tab, CancellationToken cancellationToken)
    {
        if (!tab.InView)
        {
            // A list out of view returns the count unchanged, so the caller sees no new reading;
            // one in view adds one after the usage was asked.
            return tab.UsageReadings.Value;
        }

        // The usage reading is started on the component's dispatcher because it changes tab state
        // and draws; the wait is cut short when the refresh is cancelled, without cancelling the
        // reading itself.
        await InvokeAsync(() => ReadTheUsageAsync(tab)).WaitAsync(cancellationToken);

        return tab.UsageReadings.Value + 1;
    }

    /// <summary>What the passing of time does to the lists: the usage asked again for every shown, watched list whose numbers are old.</summary>
    private void ReadTheUsageDue()
    {
        // Only lists that are shown and watched are read on the tick.
        foreach (var tab in Tabs.OfType<ResourceTab>().Where(tab => tab.Shown && tab.Watch is not null && IsTheUsageDue(tab)))
        {
            _ = ReadTheUsageAsync(tab);
        }
    }

    /// <summary>Whether the tab is picked in any workspace.</summary>
    private bool IsSelected(ClusterTab tab) => _editor.Groups.Any(group => ReferenceEquals(group.SelectedTab, tab));

    private async Task ReadTheUsageAsync(ResourceTab tab)
    {
        var connection = Session.Connection;
        if (connection is null)
        {
            return;
        }

        // The asking time is set before the reading, so a reading still in flight is not counted
        // as due again by the next tick.
        tab.UsageAskedAt = Time.GetUtcNow();

        LetGo(tab.UsageReading);
        var reading = tab.UsageReading = new CancellationTokenSource();

        try
        {
            var usage = await Dispatcher.QueryAsync(
                new ReadResourceUsage
                {
                    Context = connection.Context,
                    Namespace = SpaceOf(tab)
                },
                reading.Token);

            // The answer may land after a newer reading cancelled this one; checked here so an
            // older answer never replaces a newer one.
            if (reading.IsCancellationRequested)
            {
                return;
            }

            var before = tab.Usage;
            Take(tab, usage);

            // Where the usage object changed and the tab has an arrangement, joining it is left to
            // redraw the list, so Draw is skipped to avoid drawing twice.
            if (tab.Arrangement is { } arrangement && !ReferenceEquals(before, tab.Usage))
            {
                arrangement.Join(tab.Usage);
                return;
            }

            // Reached when the usage stayed the same object, as when an unavailable answer was
            // only marked lost; the arrangement is still joined before drawing.
            tab.Arrangement?.Join(tab.Usage);

            Draw(tab);
        }
        catch (OperationCanceledException) when (reading.IsCancellationRequested)
        {
            // Asked again or left
        }
        catch (Exception exception)
        {
            await DispatchExceptionAsync(exception);
        }
    }

    private static void Take(ResourceTab tab, ResourceUsageView usage)
    {
        // An unavailable answer does not replace numbers that were available — they are marked lost instead
        if (usage.Availability != UsageAvailabilityKind.Available
            && tab.Usage?.Availability == UsageAvailabilityKind.Available)
        {
            tab.UsageLost = true;
            return;
        }

        tab.Usage = usage;
        tab.UsageLost = false;
    }

    /// <summary>
    /// Clearing the asking time makes the usage due at once when measuring starts again.
    /// </summary>
    private static void StopMeasuring(ResourceTab tab)
    {
        LetGo(tab.UsageReading);
        tab.UsageReading = null;
        tab.UsageAskedAt = null;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_opening)
        {
            builder.OpenComponent<SplashHold>(0);
            builder.AddComponentParameter(1, "Holding", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            builder.CloseComponent();
        }

        builder.OpenComponent<MainWindowFrame>(2);
        builder.AddComponentParameter(3, "Scope", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Scope));
        builder.AddComponentParameter(4, "ToolWindows", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IReadOnlyList<MainWindowToolWindow>>(_toolWindows));
        builder.AddComponentParameter(5, "Product", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ProductName));
        builder.AddComponentParameter(6, "Logo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("_content/ZenvoMex.Ui/brand/telnerix.png"));
        builder.AddComponentParameter(7, "Version", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_version));
        builder.AddComponentParameter(8, "ToolbarStart", _topSlot);
        builder.AddComponentParameter(9, "Banner", _bannerSlot);
        builder.AddComponentParameter(10, "Editor", _editorSlot);
        builder.AddComponentParameter(11, "StatusBar", _statusSlot);
        builder.AddComponentParameter(12, "ChildContent", _overlaysSlot);
        builder.AddComponentParameter(14, "Notices", ZenvoMex.Application.About.ThirdPartyNotices.All);
        builder.AddComponentReferenceCapture(13, frame => { _frame = (MainWindowFrame)frame; });
        builder.CloseComponent();
    }

    private void MakeTheRegions()
    {
        _topSlot = Top;
        _bannerSlot = Region(_bannerRegion, _ => RefusalBanner());
        _editorSlot = CenterOf;
        _statusSlot = Status;
        DrawTheTop();
        DrawTheStatus();
        var overlays = Region(_overlaysRegion, _ => Overlays());
        var failures = Gathered(_failuresHeard, HeardOf);
        // Overlays and gathered failures share the frame's child content, each in its own observed
        // region so either can be rebuilt alone.
        _overlaysSlot = builder =>
        {
            builder.AddContent(0, overlays);
            builder.AddContent(1, failures);
            // The window's notifications (pod failures, forwards, downloads) sit above the status bar.
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "cluster-notifications");
            builder.OpenComponent<Jalronor.Sdk.Desktop.Ui.Components.Feedback.WindowNotifications>(4);
            builder.AddComponentParameter(5, "Product", ProductName);
            builder.AddComponentParameter(6, "AboveStatusBar", true);
            builder.CloseComponent();
            builder.CloseElement();
        };

        _toolWindows = new List<MainWindowToolWindow>
        {
            new MainWindowToolWindow
            {
                Name = "resources",
                Title = Text["Cluster_Resources"],
                Icon = "toolwindow/project",
                Actions = TreeActions,
                Content = Region(_treeRegion, _ => Tree())
            },
            new MainWindowToolWindow
            {
                Name = "logs",
                Title = Text["Cluster_Logs"],
                Icon = "toolwindow/run@20x20",
                ScrollsItself = true,
                Tabs = Region(_logTabsRegion, _ => LogStrip()),
                Content = Region(_logRegion, _ => RenderLog)
            },
            new MainWindowToolWindow
            {
                Name = "terminal",
                Title = Text["Cluster_Terminal"],
                Icon = "toolwindow/terminal",
                ScrollsItself = true,
                Tabs = Region(_terminalTabsRegion, TerminalTabsContent),
                Content = Region(_terminalsRegion, TerminalsContent)
            },
            new MainWindowToolWindow
            {
                Name = "analysis",
                Title = Text["Cluster_Analysis"],
                Icon = "toolwindow/problems@20x20",
                ScrollsItself = true,
                Content = Region(_analysisRegion, AnalysisContent)
            }
        };
    }

    /// <summary>Wraps a signal's consumers in an observed region, rebuilt whenever the signal changes.</summary>
    private static RenderFragment Region(ObservedState<long> state, RenderFragment<long> drawn) => builder =>
    {
        // A zero interval rebuilds the region on every change of the signal.
        builder.OpenComponent<ObservedRegion<long>>(199);
        builder.AddComponentParameter(200, nameof(ObservedRegion<long>.State), state);
        builder.AddComponentParameter(201, nameof(ObservedRegion<long>.Delay), TimeSpan.Zero);
        builder.AddComponentParameter(202, nameof(ObservedRegion<long>.ChildContent), drawn);
        builder.CloseComponent();
    };

    /// <summary>Wraps a gathered state in an observed region, rebuilt at most once per change interval.</summary>
    private static RenderFragment Gathered<T>(ObservedState<T> state, RenderFragment<T> drawn) => builder =>
    {
        // The change interval limits rebuilds while failures arrive in quick succession.
        builder.OpenComponent<ObservedRegion<T>>(203);
        builder.AddComponentParameter(204, nameof(ObservedRegion<T>.State), state);
        builder.AddComponentParameter(205, nameof(ObservedRegion<T>.Delay), ChangeInterval);
        builder.AddComponentParameter(206, nameof(ObservedRegion<T>.ChildContent), drawn);
        builder.CloseComponent();
    };

    /// <summary>What the frame's editor slot holds — the screen's center, its fragments made again only where the arrangement changed.</summary>
    private RenderFragment CenterOf(WindowArrangement arranged)
    {
        // The center fragments and the panel cache are built again only when the frame hands over
        // a different arrangement, so each render of the same arrangement reuses them.
        if (!ReferenceEquals(arranged, _arranged) || _centerDrawn is null)
        {
            _arranged = arranged;
            // Panels cached for the old arrangement are dropped together with it.
            _panels.Clear();

            _panel = (EditorPanel<ClusterTab> panel) => PanelOf(panel, arranged);

            _centerDrawn = _ => Center();
        }

        return Region(_centerRegion, _centerDrawn);
    }

    /// <summary>The screen's center: a loader while the connection is slow to come, the editor area where tabs are open, and an empty hint otherwise.</summary>
    private RenderFragment Center() => builder =>
    {
        builder.OpenElement(207, "div");
        builder.AddAttribute(208, "class", "cluster-center");
        // The center is marked busy for as long as there is no connection, whether or not the
        // loader is showing.
        builder.AddAttribute(209, "aria-busy", Session.Connection is null ? "true" : "false");
        builder.AddAttribute(210, "b-soy7jtaw7q");
        var cluster = Session.Connection;
        if (cluster is null)
        {
            // Without a connection the loader shows only once the wait counts as slow; before that
            // the center stays empty.
            if (_slow)
            {
                builder.OpenElement(211, "div");
                builder.AddAttribute(212, "class", "cluster-center-empty");
                builder.AddAttribute(213, "b-soy7jtaw7q");
                builder.OpenComponent<Loader>(214);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        else if (!_editor.IsEmpty)
        {
            builder.OpenComponent<EditorArea<ClusterTab>>(215);
            builder.AddComponentParameter(216, "Workspace", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EditorWorkspace<ClusterTab>>(_editor));
            builder.AddComponentParameter(217, "Panel", _panel);
            builder.AddComponentParameter(218, "CanClose", new Func<IReadOnlyList<ClusterTab>, Task<bool>>(CanCloseAsync));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(219, "div");
            builder.AddAttribute(220, "class", "cluster-center-empty");
            builder.AddAttribute(221, "b-soy7jtaw7q");
            builder.OpenElement(222, "h2");
            builder.AddAttribute(223, "class", "cluster-center-empty-title");
            builder.AddAttribute(224, "b-soy7jtaw7q");
            builder.AddContent(225, (string)Text["Cluster_NoTabs"]);
            builder.CloseElement();
            builder.AddMarkupContent(226, "\r\n                ");
            builder.OpenComponent<Hint>(227);
            builder.AddComponentParameter(228, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((string)Text["Cluster_Version", cluster.Version]));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    };
}
