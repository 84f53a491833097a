using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Desktop.Connections;
using Jalronor.Sdk.Desktop.Reopening;
using Jalronor.Sdk.Desktop.Sessions;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Primitives.Tables;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Application.Forwarding;
using ZenvoMex.Application.Layout;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Sessions;
using ZenvoMex.Ui.Components.Tables;

namespace ZenvoMex.Ui.Screens.Cluster;

public sealed partial class ClusterScreen
{
    /// <summary>
    /// Follows the kinds the cluster offers, laying out each list that comes in and
    /// bringing the screen in line with it.
    /// </summary>
    async Task FollowTheKindsAsync(string context, CancellationToken watch)
    {
        try
        {
            await foreach (IReadOnlyList<ResourceKindView> kinds
                in Dispatcher.Stream(new WatchResourceKinds { Context = context }, watch).WithCancellation(watch))
            {
                ResourceKindsLayout known = await LaidOutAsync(kinds, watch);
                // A list laid out after the follow was cancelled belongs to a cluster being left,
                // so it is dropped rather than drawn; the loop then ends at the next cancellation
                // check.
                if (watch.IsCancellationRequested) continue;

                // The stream is read off the renderer's context, so the screen is changed only
                // through InvokeAsync.
                await InvokeAsync(() => Renew(known));
            }
        }
        catch (OperationCanceledException) when (watch.IsCancellationRequested) { }
        catch (Exception exception) { await DispatchExceptionAsync(exception); }
    }

    /// <summary>
    /// Brings the screen in line with the kinds that came in, while it is on.
    /// </summary>
    void Renew(ResourceKindsLayout known)
    {
        // An unchanged list, or the very layout already known, needs no closing of tabs and no
        // redraw.
        if (known.Same || ReferenceEquals(known, _known)) return;

        foreach (string gone in known.Gone)
        {
            // The tabs of that kind — those that are showing its contents.
            List<ClusterTab> showing = [];
            foreach (ClusterTab tab in Tabs)
            {
                // A new manifest tab has no resource behind it yet, so it stays open when its kind
                // goes away.
                bool isAboutIt = tab is ResourceTab or ManifestTab { IsNew: false };
                if (isAboutIt && string.Equals(tab.Kind.Name, gone, StringComparison.Ordinal))
                    showing.Add(tab);
            }
            // A kind that leaves with no tab showing it is dropped silently, with no notice.
            if (showing.Count == 0) continue;

            Notify(Text["Cluster_KindRemoved", KindLabel(gone)]);
            // The tabs are gathered first and closed afterwards, since closing changes the
            // collection being walked.
            foreach (ClusterTab tab in showing) CloseTabNow(tab);
        }

        // The new layout is taken only after the gone kinds' tabs are closed, so no tab is left
        // pointing at a kind the tree no longer lists.
        Know(known);
        Draw(Regions.Tree);
    }

    /// <summary>Stops following the kinds, and forgets them.</summary>
    void StopFollowingTheKinds()
    {
        CancellationTokenSource? watch = _kindsWatch;
        // Cancelling and disposing run without being awaited, so stopping never holds up the
        // caller.
        if (watch is not null) _ = LetGoAsync(watch);

        _kindsWatch = null;
        // Clearing this makes CountedContext null until the kinds of a cluster are known again.
        _kindsOf = null;
    }

    /// <summary>Lets a followed list of the kinds go — the follow ends with it.</summary>
    static async Task LetGoAsync(CancellationTokenSource watch)
    {
        // The source is cancelled before it is disposed; the follow ends on the cancellation and
        // never sees a disposed token.
        await watch.CancelAsync();
        watch.Dispose();
    }

    /// <summary>Lets a followed list of the kinds go where there is no follow at hand.</summary>
    static void LetGo(CancellationTokenSource? source)
    {
        if (source is not null) _ = LetGoAsync(source);
    }

    /// <summary>
    /// The address is the place the screen is at. Landing on it fresh — by a refresh, a
    /// bookmark, or a link from the connections list — opens that cluster all the same, and
    /// a switch between the open ones is just landing on it again.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Pre-rendered for the first paint, there is nothing to do yet; all of it
        // begins once the screen is interactive.
        if (!RendererInfo.IsInteractive) return;

        // The screen has landed fresh whenever the session is on no cluster or on another one than
        // the address names; a switch already made by SwitchNowAsync finds them equal and opens
        // nothing a second time.
        bool landedFresh = Session.Connection?.Context != Context;
        if (landedFresh) await OpenAtTheAddressAsync();

        // What is raised up is the cluster the screen is now working in, never another's.
        if (Session.Connection is { } open && open.Context == Context)
        {
            // Everything raised here happens for the cluster the address names only, so a failed
            // landing starts nothing.
            Keep(open.Context);
            await KnowTheKindsOfAsync(open.Context);
            FollowTheFailures();
        }

        // A landing restores the project the person had open when they last closed it —
        // or does nothing at all, when it stayed open. A switch between the open ones
        // comes back here too, and the restore guards against opening a second time.
        if (Session.Connection is { } restoring && restoring.Context == Context
            && _restored != Context)
            await RestoreAsync(restoring);

        // The layout shown is the one of the cluster this screen is at.
        if (Session.Connection is { } at && at.Context == Context)
            _layoutContext = at.Context;

        // The list of known clusters is read again on every pass, so the switcher shows clusters
        // added or closed elsewhere.
        ClusterContextList result = await Dispatcher.QueryAsync(new ListClusterContexts());
        _contexts = result.Contexts;
        DrawAll();
        // Called last, after the restore, so the splash stays until the restored tabs have been
        // set up.
        EndTheOpening();
    }

    /// <summary>
    /// Takes the splash screen off once the open has everything it was holding back for —
    /// but only once the cluster is open at all, and never again.
    /// </summary>
    void EndTheOpening()
    {
        // The splash is lifted once only, and not while the session is on another cluster than the
        // address.
        if (!_opening || Session.Connection?.Context != Context) return;
        _opening = false;
        Session.ShowTheFirstScreen();
    }

    /// <summary>
    /// Whether a tab still holds the splash — dropping the claim where it is not in view
    /// or no longer awaits its first reading.
    /// </summary>
    static bool HoldsTheSplash(ClusterTab tab)
    {
        // A tab gives up its claim for good once it is out of view or has had its first reading,
        // and never takes it back here.
        if (tab.OpensTheWindow
            && (!tab.InView || !tab.AwaitsItsFirstReading))
            tab.OpensTheWindow = false;

        return tab.OpensTheWindow;
    }

    /// <summary>
    /// Takes note of whether the table has drawn any rows, and redraws the tab while it
    /// still opens the window.
    /// </summary>
    void TakeTheRowsDrawn(ResourceTab tab, int count)
    {
        // Recording the rows redraws none of the regions; only the tab itself is redrawn, and only
        // while it still holds the window.
        Only(Regions.None);

        tab.RowsOnPage = count > 0;
        if (tab.OpensTheWindow) Draw(tab);
    }

    /// <summary>
    /// Reaches the cluster the browser was pointed at.
    /// </summary>
    async Task OpenAtTheAddressAsync()
    {
        string context = Context;
        using CancellationTokenSource over = new();

        ConnectionAttempt<ClusterConnection> result;
        {
            _slow = false;
            // The kept session is read before connecting so the cluster opens straight into the
            // namespace last used; with nothing kept, or a read that failed, no namespace is
            // chosen.
            TelnerixSession? seed = await KeptOfAsync(context);
            Task<ConnectionAttempt<ClusterConnection>> trying = Dispatcher.SendAsync(new ConnectToCluster
            {
                Context = context,
                Namespace = seed?.Namespace ?? NamespaceChoice.None
            });
            // A cluster that answers at once gets no notice — only one still being
            // reached when the loader has waited out its moment is said to be loading.
            if (!trying.IsCompleted) _ = SayItIsLoadingAsync(over.Token);
            result = await trying;
            // Cancelling here ends the delay in SayItIsLoadingAsync before it can set the slow
            // flag after the answer has come.
            await over.CancelAsync();
        }
        // Cleared again because the loader may have raised it while the attempt was still pending.
        _slow = false;

        if (result.Reached is { } connection)
        {
            await OpenedAsync(connection);
            return;
        }

        // A refusal is handed to the session, and the entry screen says what it was.
        Session.Refuse(context, result.Refusal!);
        Navigation.NavigateTo("/", forceLoad: false);
    }

    /// <summary>Brings the waiting screen forward when a cluster is taking long to answer.</summary>
    async Task SayItIsLoadingAsync(CancellationToken over)
    {
        // The delay runs on the injected time source, so it can be advanced without real waiting.
        try { await Task.Delay(LoaderDelay, Time, over); }
        catch (OperationCanceledException) { return; }

        await InvokeAsync(() =>
        {
            _slow = true;
            Draw(Regions.Center);
        });
    }

    /// <summary>
    /// Moves to another open cluster — after the changes in the one being left have been
    /// dealt with — and starts over there.
    /// </summary>
    Task SwitchAsync(string name)
    {
        // A switch already running, or one to the cluster already open, is ignored before any
        // question is asked.
        if (_switching || name == Session.Connection?.Context) return Task.CompletedTask;
        return AskBeforeStoppingTheForwardsAsync(() => AskBeforeDiscardingAsync(
            Modified(), () => SwitchNowAsync(name)));
    }

    /// <summary>
    /// Connects to the named cluster and, once it is reached, opens and restores it there;
    /// a refusal is kept to be shown.
    /// </summary>
    async Task SwitchNowAsync(string name)
    {
        // Checked again because the questions before it are awaited and a second switch may have
        // started meanwhile; the flag is always cleared by the finally.
        if (_switching) return;
        _switching = true;
        try
        {
            TelnerixSession? seed = await KeptOfAsync(name);
            ConnectionAttempt<ClusterConnection> result = await Dispatcher.SendAsync(new ConnectToCluster
            {
                Context = name,
                Namespace = seed?.Namespace ?? NamespaceChoice.None
            });
            ClusterConnection? connection = result.Reached;
            if (connection is null)
            {
                // A refused switch leaves the current cluster open and untouched, and only keeps
                // the refusal to show.
                _refused = new RefusedConnection { Context = name, Refusal = result.Refusal! };
                return;
            }

            _refused = null;
            // The one being left is kept as it was before the switch — every tab, every
            // expanded folder — so opening it up again on the next page restores the lot.
            await SaveTheSessionNowAsync();
            // Moved to the new cluster before the restore, so the layout it restores is the new
            // cluster's.
            _layoutContext = connection.Context;

            await OpenedAsync(connection);
            await RestoreAsync(connection);
            // The address is changed last; the parameter pass it causes finds the session already
            // there and does not connect again.
            Navigation.NavigateTo(AddressOf(connection.Context), forceLoad: false);
        }
        finally { _switching = false; }
    }

    /// <summary>
    /// Records a reached connection on the screen and its session, stopping whatever was
    /// still being watched on the cluster it is leaving — the kinds, the failures, the
    /// terminals — so a forgotten cluster is not quietly kept on.
    /// </summary>
    async Task OpenedAsync(ClusterConnection connection)
    {
        // A cluster being switched away from is stopped — logs, terminals and
        // port-forwards all belong to it, and none can continue against the next context.
        ClusterConnection? previous = Session.Connection;
        // Reopening the same cluster keeps everything watched on it; only a move to another
        // context stops them.
        if (previous is not null && previous.Context != connection.Context)
        {
            StopEveryWatch();
            StopFollowingTheKinds();
            StopFollowingTheFailures();
            CloseTheNoticesOfThePods();
            CloseEveryLog();
            await CloseEveryTerminalAsync();
            await Dispatcher.SendAsync(new StopPortForwards());
            // Port-forwards are stopped before the cluster they run against is closed.
            await Dispatcher.SendAsync(new CloseCluster { Context = previous.Context });
        }

        Session.Open(connection);
        // The kinds of the new cluster are asked for before anything on it is drawn.
        await KnowTheKindsOfAsync(connection.Context);
    }

    /// <summary>Closes the cluster being worked in.</summary>
    Task CloseAsync()
    {
        return AskBeforeStoppingTheForwardsAsync(
            () => AskBeforeDiscardingAsync(Modified(), CloseNowAsync));
    }

    /// <summary>
    /// Stops watching the cluster, lets it go, and leaves for the entry screen.
    /// </summary>
    async Task CloseNowAsync()
    {
        // Kept as it was when the window closed — every tab, every ticked column, every
        // expanded folder — so opening it up again on the next page restores the lot.
        await SaveTheSessionNowAsync();
        StopEveryWatch();
        StopAnalyzing();
        StopFollowingTheKinds();
        StopFollowingTheFailures();
        CloseEveryLog();
        await CloseEveryTerminalAsync();
        await Dispatcher.SendAsync(new StopPortForwards());
        if (Session.Connection is { } connection)
            await Dispatcher.SendAsync(new CloseCluster { Context = connection.Context });
        // The session is closed only after the cluster has been let go, so nothing is still on it.
        Session.Close();
        // The window is closed on purpose, so the project is not reopened next time.
        await ForgetTheKeptAsync();
        Navigation.NavigateTo("/", forceLoad: false);
    }

    /// <summary>Remembers the cluster whose window is being looked at.</summary>
    void Keep(string context)
    {
        // The same cluster is not remembered twice in a row.
        if (context == _kept) return;
        _kept = context;
        // Chained behind the previous command, so the remembered cluster is always the last one
        // sent.
        _keeping = AfterAsync(_keeping, new KeepReopenedProject(context));
    }

    /// <summary>Forgets the remembered one — on closing, which is a refusal.</summary>
    Task ForgetTheKeptAsync()
    {
        _kept = null;
        _keeping = AfterAsync(_keeping, new ForgetReopenedProject());
        return _keeping;
    }

    /// <summary>Every remembering after one already waiting — there is only ever one.</summary>
    async Task AfterAsync(Task before, ICommand command)
    {
        // Each command waits for the one queued before it, keeping keep and forget in the order
        // they were asked.
        await before;
        await Dispatcher.SendAsync(command);
    }

    /// <summary>Switches to the namespace picked, and remembers it for the next page.</summary>
    void Use(string name)
    {
        Only(Regions.None);
        Session.Use(name);
        KeepTheSession();
    }

    /// <summary>Dismisses the message about a cluster that has not been reached.</summary>
    void DismissTheRefusal()
    {
        _refused = null;
    }

    /// <summary>
    /// Redraws from outside the screen — when the session changes — pulling the tabs off
    /// the old cluster and onto the new one.
    /// </summary>
    void Redraw() => InvokeAsync(() =>
    {
        // Read once, so every kind of tab below is checked against the same cluster.
        string? reachedContext = Session.Connection?.Context;
        // A manifest tab stops reading when no cluster is open, and reads again when it
        // was read from another cluster than the one open now.
        foreach (ManifestTab tab in Tabs.OfType<ManifestTab>())
        {
            if (reachedContext is null) StopReading(tab);
            else if (tab.ReadContext is not null
                && !string.Equals(tab.ReadContext, reachedContext, StringComparison.Ordinal))
                Read(tab);
        }
        // The overview follows the switch as a reading of the cluster it was taken
        // from too — as does everything else shown of a cluster.
        foreach (OverviewTab tab in Tabs.OfType<OverviewTab>())
        {
            if (reachedContext is null) StopWatching(tab);
            else if (!string.Equals(tab.ReadContext, reachedContext, StringComparison.Ordinal))
                Watch(tab);
        }
        foreach (MetricsTab tab in Tabs.OfType<MetricsTab>())
        {
            if (reachedContext is null) StopWatching(tab);
            else if (!string.Equals(tab.ReadContext, reachedContext, StringComparison.Ordinal))
                Watch(tab);
        }
        foreach (TopologyTab tab in Tabs.OfType<TopologyTab>())
        {
            if (reachedContext is null) StopWatching(tab);
            else if (!string.Equals(tab.ReadContext, reachedContext, StringComparison.Ordinal))
                Watch(tab);
        }
        FollowTheNamespaceInTheTopology();
        foreach (TimelineTab tab in Tabs.OfType<TimelineTab>())
        {
            if (reachedContext is null) StopWatching(tab);
            else if (!string.Equals(tab.ReadContext, reachedContext, StringComparison.Ordinal))
                Watch(tab);
        }
        FollowTheNamespaceInTheTimeline();
        foreach (DashboardTab tab in Tabs.OfType<DashboardTab>())
        {
            if (reachedContext is null) StopWatching(tab);
            else if (!string.Equals(tab.ReadContext, reachedContext, StringComparison.Ordinal))
                Watch(tab);
        }
        HashSet<ClusterTab> followed = [];
        foreach (ResourceTab tab in Tabs.OfType<ResourceTab>())
        {
            // With no cluster open, every table stops following.
            if (reachedContext is null) Stop(tab);
            else if (tab.FollowDeferred)
                // A table that was not being followed stays that way — its first read
                // waits for it to be brought into view, as it did on opening.
            { }
            else if (!string.Equals(tab.WatchedContext, reachedContext, StringComparison.Ordinal)
                || !string.Equals(tab.WatchedNamespace, SpaceOf(tab), StringComparison.Ordinal))
            {
                // A table is followed again only when the cluster or the namespace it watched has
                // changed.
                Follow(tab);
                followed.Add(tab);
            }
        }
        FollowTheFailures();
        AnalyzeAgainIfMoved(reachedContext);
        Draw(Regions.Top | Regions.Banner | Regions.Center | Regions.Status
            | Regions.Overlays | Regions.Tree | Regions.Analysis);
        // Tabs just followed are left out; following them draws them already.
        foreach (ClusterTab tab in _open.Where(tab => !followed.Contains(tab))) Draw(tab);
    });

    /// <summary>
    /// The context of the open cluster, when it is the one whose kinds are known —
    /// <see langword="null"/> otherwise.
    /// </summary>
    string? CountedContext
    {
        get
        {
            // The context is handed out only once its kinds are known, so nothing is counted
            // against another cluster's kinds.
            if (Session.Connection is not { } open || _kindsOf != open.Context) return null;
            return open.Context;
        }
    }

    /// <summary>
    /// The namespace a table's resources are taken in, when the kind is namespaced —
    /// <see langword="null"/> for the whole cluster.
    /// </summary>
    string? SpaceOf(ResourceTab tab) =>
        !tab.Kind.IsNamespaced ? null : Session.Namespace;

    /// <summary>Opens a tool window in the frame.</summary>
    void Show(string window)
    {
        _frame?.OpenAsync(window);
    }

    /// <summary>Moves the focus to the stripe button of a window.</summary>
    ValueTask FocusTheStripeButtonAsync(string window)
    {
        return _frame?.FocusStripeButtonAsync(window) ?? ValueTask.CompletedTask;
    }

    /// <summary>
    /// Persists a resize of a column onto the cluster's arrangement.
    /// </summary>
    Task ResizeColumnAsync(ResourceTab tab, ColumnWidth resized)
    {
        Only(Regions.None);    // a column is resized while the window stands where it was
        return _frame is null ? Task.CompletedTask : _frame.ChangeArrangementAsync(
            arrangement => arrangement.WithColumnWidth(tab.Kind.Name, resized.Column, resized.Width));
    }

    /// <summary>
    /// Persists having shown or hidden columns — the whole set of hideable columns as it
    /// stands.
    /// </summary>
    Task HideColumnsAsync(ResourceTab tab, IReadOnlySet<string> hidden)
    {
        Only(Regions.None);    // columns are shown or hidden with the window as it is
        return _frame is null ? Task.CompletedTask : _frame.ChangeArrangementAsync(
            arrangement =>
                ResourceTable.HideableKeys.Aggregate(arrangement, (arranged, column) =>
                    arranged.WithColumnHidden(tab.Kind.Name, column, hidden.Contains(column))));
    }

    /// <summary>
    /// How many times this component has been drawn on its own — a sign of redraws that do not
    /// come down supplied parameters, measured by the screen tests.
    /// </summary>
    internal int DrawnItself { get; private set; }

    /// <summary>
    /// Counts the render, and starts listening after the first one.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Counted on every render, including the first.
        DrawnItself++;
        if (firstRender) await ListenAsync();
    }

    /// <summary>
    /// Moves the focus to the server entry of the status bar — once it is due, and only
    /// once the forwards entry is no longer standing on it.
    /// </summary>
    async Task FocusTheServerDueAsync()
    {
        if (!_focusTheServerAfterRender || _statusBar is null) return;

        // While the forwards entry is still in the status bar, the focus waits for a later render.
        foreach (StatusBarEntry entry in _statusRegion.Value.Widgets)
            if (entry.Key == TheForwardsWidget) return;

        _focusTheServerAfterRender = false;
        await _statusBar.FocusAsync(TheServerWidget);
    }

    #region Restoring the session

    /// <summary>
    /// Restores what the person had on at this cluster — the namespace they were working
    /// in, and the tabs they had open with it in view.
    /// </summary>
    async Task RestoreAsync(ClusterConnection connection)
    {
        _restored = connection.Context;
        // A session read moments before for this same cluster is used again instead of a second
        // query; it is cleared after, so a later restore reads afresh.
        TelnerixSession? kept = _keptOf is { Item1: var of, Item2: var seen }
            && of == connection.Context ? seen
            : await KeptOfAsync(connection.Context);
        _keptOf = null;
        // Nothing is restored when the session is fresh or unreadable, or when the open connection
        // changed while it was read; a cluster with nothing kept starts without the tabs of the one left.
        if (Session.Connection != connection) return;
        if (kept is null || kept.Equals(TelnerixSession.Fresh))
        {
            _editor.CloseWhere(_ => true);
            return;
        }

        // The namespace goes back first, then the tabs; an unread tab is read when it
        // is shown.
        _restoring = true;
        try
        {
            if (kept is { Namespace.Chosen: true })
            {
                NamespaceChoice choice = kept.Namespace;
                // A kept namespace the cluster no longer has is left out, and the session stays in
                // its current one; a null name stands for all namespaces.
                if (choice.Name is null
                    || connection.Namespaces.Contains(choice.Name, StringComparer.Ordinal))
                    Session.Use(choice.Name);
            }

            Dictionary<string, ClusterTab> reopened = new(StringComparer.Ordinal);
            // The tab in view in each group is the selected one if it is still there, otherwise
            // its first; an empty group gives none.
            HashSet<string> inView = kept.Editor.Groups
                .Select(group => group.Tabs.Any(tab => tab.Key == group.Selected)
                    ? group.Selected
                    : group.Tabs.FirstOrDefault()?.Key)
                .OfType<string>()
                .ToHashSet(StringComparer.Ordinal);

            IEnumerable<EditorTabGroup<ClusterTab>> groups = kept.Editor.Groups.Select(group =>
            {
                List<(TelnerixTab, ClusterTab)> opened = group.Tabs
                    .Select(tab => (tab, Reopen(tab, reopened, inView.Contains(tab.Key))))
                    .Where(pair => pair.Item2 is not null).ToList()!;
                // A selected tab that could not be reopened leaves the group with no selection.
                string? selected = opened.FirstOrDefault(pair => pair.Item1.Key == group.Selected).Item2?.Key;
                // While the project is opening, the tabs in view hold the window until
                // their first reading, as a fresh project's do.
                if (_opening)
                    foreach ((TelnerixTab tab, ClusterTab made) in opened)
                        made.OpensTheWindow |= inView.Contains(tab.Key);
                return EditorTabGroup<ClusterTab>.Of(opened.Select(pair => pair.Item2), selected);
            });
            _editor.FromSession(EditorSession<ClusterTab>.Of([.. groups], kept.Editor.FocusedGroup,
                kept.Editor.Orientation, kept.Editor.ToolWindowOpen));

            // Tables held back are followed once the others have had their first rows.
            List<ResourceTab> tables = reopened.Values.OfType<ResourceTab>().Distinct().ToList();
            // Only held-back tables need a later follow, and it is not awaited so the restore ends
            // at once.
            if (tables.Exists(table => table.FollowDeferred))
                _ = FollowTheTablesOutOfViewAsync(tables);
        }
        finally { _restoring = false; }
    }

    /// <summary>
    /// Follows the resource tables that were held back, once the others have had their
    /// first answer, as long as they are still open.
    /// </summary>
    async Task FollowTheTablesOutOfViewAsync(IReadOnlyList<ResourceTab> tables)
    {
        try
        {
            // Waits on the tables already followed; the screen leaving cancels the wait and
            // nothing is followed.
            await Task.WhenAll(tables.Where(table => !table.FollowDeferred)
                .Select(table => table.FirstRows.Task))
                .WaitAsync(_leaving.Token);
        }
        catch (OperationCanceledException) { return; }

        await InvokeAsync(() =>
        {
            HashSet<ClusterTab> open = Tabs.ToHashSet();
            // A table closed in the meantime is not followed.
            foreach (ResourceTab table in tables.Where(table =>
                table.FollowDeferred && open.Contains(table)))
                Follow(table);
        });
    }

    /// <summary>
    /// The session a project opens into — <see langword="null"/> when it could not be
    /// read, or the screen is leaving.
    /// </summary>
    async Task<TelnerixSession?> KeptOfAsync(string context)
    {
        try
        {
            TelnerixSession kept = await Dispatcher.QueryAsync(new GetEditorSession<TelnerixSession>(
                TelnerixWindowLayout.ScopeOf(context)), _leaving.Token);
            _keptOf = (context, kept);
            return kept;
        }
        catch (OperationCanceledException) when (_leaving.IsCancellationRequested) { return null; }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    #endregion
}
