using System.Collections.Immutable;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Ui.Components.Dashboards;
using ZenvoMex.Ui.Components.Tables;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Ui.Components.Editor;
using Jalronor.Sdk.Desktop.Ui.Components.Updates;
using Jalronor.Sdk.Ui.Components.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>The screen for one open cluster — every overview, list, manifest, and metrics tab.</summary>
public sealed partial class ClusterScreen : ComponentBase, IAsyncDisposable, IClusterTabNames, IHandleEvent
{
    private async Task<bool> CanCloseAsync(IReadOnlyList<ClusterTab> tabs)
    {
        // A modified tab open in two or more editor groups does not count as unsaved here, because
        // closing these tabs still leaves a copy of it open.
        var unsaved = tabs.OfType<ManifestTab>()
            .Where(tab => tab.Modified && _editor.Groups.Count(group => group.IndexOf(tab.Key) >= 0) < 2)
            .ToList();
        if (unsaved.Count is 0) return true;

        // The continuation runs asynchronously, so answering the question does not resume the
        // caller inside the dialog's own callback.
        var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        await AskBeforeDiscardingAsync(unsaved, () =>
        {
            answer.TrySetResult(true);
            return Task.CompletedTask;
        }, () => answer.TrySetResult(false));
        // The question lives in the overlay region, which has to be drawn so the prompt appears
        // before this awaits the answer.
        Draw(Regions.Overlays);
        return await answer.Task;
    }

    private string LabelOf(ClusterTab tab) => tab switch
    {
        ManifestTab resource => LabelOf(resource),
        OverviewTab => Text["Cluster_Overview"],
        MetricsTab metrics => Text["Cluster_Metrics", metrics.Workload.Name],
        TopologyTab topology => LabelOf(topology),
        TimelineTab timeline => LabelOf(timeline),
        DashboardTab dashboard => dashboard.Dashboard.Name,
        _ => KindLabel(tab.Kind.Name),
    };

    string IClusterTabNames.NameOf(ClusterTab tab) => LabelOf(tab);

    string IClusterTabNames.TitleOf(ClusterTab tab) =>
        tab is ManifestTab resource ? TitleOf(resource) : LabelOf(tab);

    private Task CloseTabNow(ClusterTab tab)
    {
        // Matches by reference, so only this tab instance closes and any other tab with an equal
        // key stays open.
        _editor.CloseWhere(each => ReferenceEquals(each, tab));
        return Task.CompletedTask;
    }

    // Every watch lives on the context's own storage (ClusterSession) and survives the tab unmounting, so
    // nothing stops them when the screen does — this runs once the reconnect has retired the context.
    private void StopEveryWatch()
    {
        foreach (var tab in Tabs.OfType<ResourceTab>()) Stop(tab);
        foreach (var tab in Tabs.OfType<OverviewTab>()) StopWatching(tab);
        foreach (var tab in Tabs.OfType<MetricsTab>()) StopWatching(tab);
        foreach (var tab in Tabs.OfType<TopologyTab>()) StopWatching(tab);
        foreach (var tab in Tabs.OfType<TimelineTab>()) StopWatching(tab);
        foreach (var tab in Tabs.OfType<DashboardTab>()) StopWatching(tab);
    }

    private static void Stop(ResourceTab tab)
    {
        // Stop clears every watch field, so FollowAsync can call it first and a tab followed again
        // never keeps two streams alive.
        LetGo(tab.Watch);
        tab.Watch = null;
        tab.WatchedContext = null;
        tab.WatchedNamespace = null;
        tab.Arrangement = null;
        tab.Reconnecting = false;
        StopMeasuring(tab);
    }

    private void Follow(ResourceTab tab) => _ = FollowAsync(tab);

    private async Task FollowAsync(ResourceTab tab)
    {
        if (Session.Connection is not { } connection) return;

        Stop(tab);
        // A new token for each follow. An earlier FollowAsync still looping sees its own token
        // cancelled by Stop and leaves the loop.
        var watch = tab.Watch = WhileHere();
        var lifetime = watch.Token;

        using var answered = CancellationTokenSource.CreateLinkedTokenSource(lifetime);
        var namespaceName = SpaceOf(tab);

        tab.WatchedContext = connection.Context;
        tab.WatchedNamespace = namespaceName;
        tab.Loading = true;
        tab.Slow = false;
        tab.ShownLongEnough = Task.CompletedTask;
        tab.FollowDeferred = false;
        // The arrangement is told whether the tab is on screen, so a hidden table does not request
        // usage until ShowTheTablesInView shows it.
        tab.InView = tab.Shown = IsSelected(tab);
        var arrangement = tab.Arrangement = new ResourceArrangement(Time);
        arrangement.FilterBy(tab.Filter);
        arrangement.OrderBy(ResourceTable.OrderOf(tab.Sort));
        arrangement.Join(tab.Usage);
        arrangement.Show(tab.Shown);
        MeasureFromNow(tab);
        Draw(tab);

        try
        {
            var query = new WatchResources
            {
                Context = connection.Context,
                Kind = tab.Kind.Name,
                Namespace = namespaceName,
                Arrangement = arrangement,
            };

            await using var events = Dispatcher.Stream(new WatchResourceTable { Watch = query }, lifetime).GetAsyncEnumerator(lifetime);
            var next = events.MoveNextAsync();
            if (!next.IsCompleted) SayTheListingIsSlowAsync(tab, answered.Token);

            // The token is checked again after each frame, because a frame already produced can
            // still arrive after Stop.
            while (await next && !watch.IsCancellationRequested)
            {
                switch (events.Current)
                {
                    case ResourceTableLaid laid:
                        if (tab.Loading)
                        {
                            // Once the slow notice has gone up, it stays for at least
                            // ResourceLoaderMinimum before the rows replace it, so a spinner never
                            // flashes for a moment; until it goes up this is an already finished
                            // task.
                            await tab.ShownLongEnough;
                            // Calls off a slow notice still waiting out its delay, so it cannot
                            // turn up after rows are on screen.
                            answered.Cancel();
                        }

                        Show(tab, laid, namespaceName);
                        break;
                    case ResourceWatchInterrupted:
                        tab.Reconnecting = true;
                        Draw(tab);
                        break;
                    case ResourceWatchResumed:
                        tab.Reconnecting = false;
                        Draw(tab);
                        break;
                }

                next = events.MoveNextAsync();
            }
        }
        catch (OperationCanceledException) when (watch.IsCancellationRequested)
        {
        }
        catch (Exception exception)
        {
            await DispatchExceptionAsync(exception);
        }
    }

    private static void Show(ResourceTab tab, ResourceTableLaid laid, string namespaceName)
    {
        tab.Rows = laid.Rows;
        tab.Total = laid.Total;
        tab.Changed = laid.Changed;
        tab.Truncated = laid.IsTruncated;
        tab.Refusal = laid.Refusal;
        tab.Namespace = namespaceName;
        tab.Loading = false;
        tab.Slow = false;
        tab.ShownLongEnough = Task.CompletedTask;
        Draw(tab);
        // Uses TrySetResult because every later frame lands here too and only the first one
        // completes FirstRows.
        tab.FirstRows.TrySetResult();
    }

    private void KeepTheSelection(ResourceTab tab, ResourceSelection selection)
    {
        // Keeping a selection redraws no region; the table already shows it.
        Only(Regions.None);
        tab.Selection = selection;
    }

    private void FilterTheRows(ResourceTab tab, string filter)
    {
        Within(tab, () =>
        {
            tab.Filter = filter;
            tab.Arrangement?.FilterBy(filter);
        });
    }

    private void OrderTheRows(ResourceTab tab, Jalronor.Sdk.Ui.Components.Tables.TableSort sort)
    {
        Within(tab, () =>
        {
            tab.Sort = sort;
            tab.Arrangement?.OrderBy(ResourceTable.OrderOf(sort));
        });
    }

    // Most tabs stay mounted while hidden — see ClusterScreen.razor. Tables ask the API for CPU/memory
    // usage, which takes seconds, so only the one on screen burns server time and shows that in plain.
    private void ShowTheTablesInView()
    {
        foreach (var tab in Tabs)
        {
            var shown = IsSelected(tab);
            // Only tabs whose visibility changed are touched, so calling this on every selection
            // change is cheap for the rest.
            if (tab.InView == shown) continue;

            tab.InView = shown;

            if (tab is ResourceTab resourceTab)
            {
                resourceTab.Shown = shown;
                // A table opened while hidden starts its watch on its first showing, and that
                // start draws the tab itself.
                if (shown && resourceTab.FollowDeferred)
                {
                    Follow(resourceTab);
                    continue;   // open drew the tab already
                }

                if (resourceTab.Arrangement is not { } arrangement)
                {
                    if (shown && tab.DrawDue) Draw(tab);
                    continue;
                }

                var checkUsage = shown && IsTheUsageDue(resourceTab);
                // When usage is due, the draw below is skipped, so the table is not drawn twice
                // before usage arrives.
                if (checkUsage) arrangement.AwaitUsage();

                // The check may not have produced rows by the time the tab comes back — drawing again is
                // then a spinner replacing a table they were just shown.
                arrangement.Show(shown);
                if (shown && tab.DrawDue && !resourceTab.Loading && !checkUsage) Draw(tab);
                continue;
            }
            else if (tab is TopologyTab or TimelineTab)
            {
                // Once per hide after the work has quieted — not per frame of the layout. The graph is drawn
                // again the moment they come back (InView drives its arguments), so it never goes out of date.
                tab.Drawn.Update(Next);

                // A one-shot tab has no stream to follow — hiding drops the revision it drew against, so the
                // covered change waits for the coming back instead of arriving with it.
                if (shown)
                {
                    (tab as TopologyTab)?.ShowTheLatest();
                    (tab as TimelineTab)?.ShowTheLatest();
                }
            }

            if (tab is ManifestTab manifest && manifest.Seen is { } seen)
            {
                seen.InView = shown;

                // Covers a change that arrived while the tab was hidden — `Changed` holds off the comparison while
                // the manifest cannot be shown, and nothing else revisits it until the next frame of the watch.
                if (shown) TakeWhatWasSeen(manifest, seen);
            }

            if (shown && tab.DrawDue) Draw(tab);
        }

        // The usage the tables awaited above is asked for now, not at the next tick of the interval.
        ReadTheUsageDue();
    }

    private async Task SayTheListingIsSlowAsync(ResourceTab tab, CancellationToken over)
    {
        try
        {
            await Task.Delay(ResourceLoaderDelay, Time, over);
        }
        catch (OperationCanceledException)
        {
            return;   // the rows arrived first — nothing was said
        }

        await InvokeAsync(() =>
        {
            // InvokeAsync can run after the rows have landed, so the token is checked again on the
            // render thread before the notice is shown.
            if (over.IsCancellationRequested) return;   // arrived while the notice was on its way onto the screen

            // Uses the same token, so rows that arrive later still end the wait, and a retired
            // watch does not keep it running.
            tab.ShownLongEnough = Task.Delay(ResourceLoaderMinimum, Time, over);
            tab.Slow = true;
            Draw(tab);
        });
    }

    private void OpenManifest(ResourceTab from, ResourceSummaryView row) =>
        OpenManifest(from.Kind, row.Namespace, row.Name);

    private void OpenManifest(
        ResourceKindView kind, string? @namespace, string name)
    {
        var key = ManifestTab.KeyOf(kind.Name, @namespace, name);
        // Opening a resource that already has a tab selects that tab instead of opening a second
        // editor for it.
        if (Tabs.OfType<ManifestTab>().FirstOrDefault(
            tab => tab.ResourceKey == key) is { } existing)
        {
            SelectTab(existing);
            return;
        }

        var tab = new ManifestTab { Kind = kind, Namespace = @namespace, Name = name, Names = this };
        _editor.Open(tab);
        Read(tab);
    }

    private Task<IReadOnlyList<ManifestProblem>?> ValidateAsync(string yaml, CancellationToken cancellationToken)
    {
        if (Session.Connection is not { } connection) return Task.FromResult<IReadOnlyList<ManifestProblem>?>(null);

        return Dispatcher.QueryAsync(new ValidateResourceManifest
        {
            Context = connection.Context,
            Yaml = yaml,
        }, cancellationToken);
    }

    private Task<ManifestFieldDocumentation?> DescribeAsync(string yaml, int line, int column, CancellationToken cancellationToken)
    {
        if (Session.Connection is not { } connection) return Task.FromResult<ManifestFieldDocumentation?>(null);

        return Dispatcher.QueryAsync(new DescribeManifestField
        {
            Context = connection.Context,
            Yaml = yaml,
            Line = line,
            Column = column,
        }, cancellationToken);
    }

    private Task<ManifestCompletion?> CompleteAsync(string yaml, int line, int column, CancellationToken cancellationToken)
    {
        if (Session.Connection is not { } connection) return Task.FromResult<ManifestCompletion?>(null);

        return Dispatcher.QueryAsync(new CompleteManifestField
        {
            Context = connection.Context,
            Yaml = yaml,
            Line = line,
            Column = column,
        }, cancellationToken);
    }

    private void Read(ManifestTab tab)
    {
        _ = ReadAsync(tab);
    }

    private async Task ReadAsync(ManifestTab tab)
    {
        // A new document has nothing in the cluster to read.
        if (Session.Connection is not { } connection || tab.IsNew) return;

        StopReading(tab);
        var reading = tab.Reading = WhileHere();
        var lifetime = reading.Token;
        tab.ReadContext = connection.Context;
        tab.Loading = true;
        tab.Slow = false;
        Draw(tab);

        try
        {
            var manifest = Dispatcher.QueryAsync(
                ManifestOf(connection.Context, tab.Kind, tab.Namespace, tab.Name), lifetime);
            if (!manifest.IsCompleted) SayTheReadingIsSlowAsync(tab, lifetime);

            var read = await manifest;
            // A newer read or StopReading has taken over, so this result is dropped and the newer
            // one's state stays.
            if (reading.IsCancellationRequested) return;

            // Cancels the slow notice that is still waiting; the read itself has already finished.
            await reading.CancelAsync();
            tab.Reading = null;
            tab.Loading = false;
            tab.Slow = false;
            tab.Refusal = read.Refusal;
            // On a refusal the yaml, the edit and any watch are left as they were, and only the
            // refusal is shown.
            if (read.Refusal is null)
            {
                tab.Yaml = read.Yaml;

                // Conflict resolution reloads after discarding the user's edits — reloading alone also drops a
                // document edited afterwards, so there it is applied back instead of lost.
                if (tab.KeepsTheEditOnRead) tab.KeepsTheEditOnRead = false;
                else tab.DropTheEdit();

                tab.ApplyRefusal = null;
                FollowTheResource(tab, read.Yaml, read.Version);
            }

            Draw(tab);
            Draw(Regions.Center | Regions.Status);
        }
        catch (OperationCanceledException) when (reading.IsCancellationRequested)
        {
        }
        catch (Exception exception)
        {
            await DispatchExceptionAsync(exception);
        }
    }

    private async Task SayTheReadingIsSlowAsync(ManifestTab tab, CancellationToken over)
    {
        try
        {
            await Task.Delay(ResourceLoaderDelay, Time, over);
        }
        catch (OperationCanceledException)
        {
            return;   // the document arrived first — nothing was said
        }

        await InvokeAsync(() =>
        {
            if (over.IsCancellationRequested) return;   // arrived while the notice was on its way onto the screen

            tab.Slow = true;
            Draw(tab);
        });
    }

    private static void StopReading(ManifestTab tab)
    {
        tab.Reading?.Cancel();
        tab.Reading?.Dispose();
        tab.Reading = null;
        tab.Loading = false;
        tab.Slow = false;
        StopFollowingTheResource(tab);
    }

    private static void StopFollowingTheResource(ManifestTab tab)
    {
        tab.Watch?.Cancel();
        tab.Watch?.Dispose();
        tab.Watch = null;
        tab.Seen = null;
    }

    private void FollowTheResource(ManifestTab tab, string yaml, string version)
    {
        // A change is measured against the cluster version the document was read at — so start from the one just
        // read.
        StopFollowingTheResource(tab);
        tab.Version = null;
        tab.ChangedInCluster = false;
        tab.Deleted = false;

        // Only kinds in _kinds are followed. After the reset above, other tabs simply show no
        // outside changes.
        if (Session.Connection is not { } connection || tab.IsNew || !_kinds.Contains(tab.Kind)) return;

        _ = FollowTheResourceAsync(tab, connection.Context, yaml, version);
    }

    private async Task FollowTheResourceAsync(ManifestTab tab, string context, string yaml, string version)
    {
        var watch = tab.Watch = WhileHere();
        var lifetime = watch.Token;
        // A new Seen object for each follow. TakeWhatWasSeen ignores any older object by
        // reference, so a stream being replaced cannot write into the tab.
        var seen = tab.Seen = new ManifestWatchSeen { InView = tab.InView };
        try
        {
            var query = new WatchResourceManifestInto
            {
                Watch = new WatchResourceManifest
                {
                    Context = context,
                    Kind = tab.Kind.Name,
                    Namespace = tab.Namespace,
                    Name = tab.Name,
                    Yaml = yaml,
                    Version = version,
                },
                Seen = seen,
            };

            await foreach (var current in Dispatcher.Stream(query, lifetime).WithCancellation(lifetime))
            {
                if (watch.IsCancellationRequested) return;

                TakeWhatWasSeen(tab, current);
            }
        }
        catch (OperationCanceledException) when (watch.IsCancellationRequested)
        {
        }
        catch (Exception exception)
        {
            await DispatchExceptionAsync(exception);
        }
    }

    private void TakeWhatWasSeen(ManifestTab tab, ManifestWatchSeen seen)
    {
        // Take drains what has built up, so events seen while the tab was hidden are applied
        // together once, and an empty batch draws nothing.
        if (!ReferenceEquals(tab.Seen, seen) || seen.Take() is not { Count: > 0 } events) return;

        var modified = tab.Modified;
        foreach (var happened in events) Changed(tab, happened);

        // The tabs themselves only redraw when one turns edited or comes clean.
        Draw(tab);
        // The central region is drawn again only when the modified mark flips, which is what the
        // tab strip shows.
        if (tab.Modified != modified) Draw(Regions.Center);
    }

    private static void Changed(ManifestTab tab, ResourceManifestEvent happened)
    {
        // Deletion replaces any changed-in-cluster notice, since there is nothing left to reload.
        if (happened is ResourceManifestDeleted)
        {
            tab.Deleted = true;
            tab.ChangedInCluster = false;
            return;
        }

        if (happened is not ResourceManifestChanged changed) return;

        // A clean tab simply takes what the cluster now holds.
        if (!tab.Modified)
        {
            tab.Yaml = changed.Yaml;
            tab.DropTheEdit();
            tab.Version = null;
            tab.ChangedInCluster = false;
            return;
        }

        // A change to the status alone touches nothing but the version, which a later apply is held against —
        // unless a spec change is already pending, whose version it must not advance.
        if (changed.OnlyStatus && !tab.ChangedInCluster)
        {
            // For example, with a clean spec and a status-only change at version 12, a later apply
            // is checked against 12 and the notice stays hidden.
            tab.Version = changed.Version;
            return;
        }

        tab.ChangedInCluster = true;
    }

    private string TitleOf(ManifestTab tab) => tab switch
    {
        { IsNew: true, File: { } file } => file,
        { IsNew: true } => Text["Cluster_New_Tab"],
        { Namespace: { } namespaceName } => Text["Cluster_Manifest_Title_InNamespace", KindLabel(tab.Kind.Name), namespaceName, tab.Name],
        _ => Text["Cluster_Manifest_Title_InCluster", KindLabel(tab.Kind.Name), tab.Name],
    };

    private string LabelOf(ManifestTab tab) => tab.IsNew ? tab.FileName ?? Text["Cluster_New_Tab"] : tab.Name;

    // A fresh editor holds no document to begin with — folding a file the user opened would hide what they came
    // for, so only a read from the cluster (which owns the field) is folded.
    private static IReadOnlyList<string> FoldedOf(ManifestTab tab) => tab.IsNew ? [] : FoldedOnOpen;

    /// <summary>
    /// A Secret read from the cluster counts as one, but one opened from a file does not.
    /// </summary>
    private static bool IsASecret(ManifestTab tab) =>
        tab.File is null && tab.Kind is { ManifestKind: "Secret", ApiVersion: "v1" };

    private LocalizedString HintOf(ManifestTab tab) => tab switch
    {
        { IsNew: true, Documents: > 1 } => Text["Cluster_New_Documents_Hint", tab.Documents],
        { IsNew: true } => Text["Cluster_New_Hint"],
        { Namespace: { } namespaceName } => Text["Cluster_Manifest_Hint_InNamespace", KindLabel(tab.Kind.Name), namespaceName],
        _ => Text["Cluster_Manifest_Hint_InCluster", KindLabel(tab.Kind.Name)],
    };

    private RenderFragment NoticeOf(ManifestTab tab)
    {
        if (tab is not null)
        {
            // Banners go by priority: apply refusal, refused documents, deletion, outside change,
            // and finally the reading state.
            if (tab.ApplyRefusal is { } refused) return NoticeOf(tab, refused);

            if (tab.RefusedDocuments is { Count: > 0 } refusedDocuments)
                return InlineBanner(BannerKind.Warning,
                    Text["Cluster_Apply_Documents_Refused", refusedDocuments.Count, tab.Documents],
                    tab.RefusedSaid, []);

            if (tab.Deleted)
                return InlineBanner(BannerKind.Warning, Text["Cluster_Manifest_DeletedFromCluster", tab.Kind.ManifestKind, tab.Name], null, []);

            if (tab.ChangedInCluster)
                return InlineBanner(BannerKind.Warning,
                    Text["Cluster_Manifest_ChangedInCluster", tab.Kind.ManifestKind, tab.Name], null,
                    actions: [
                        BannerLink(Text["Cluster_Apply_Reload"], EventCallback.Factory.Create(this, () => FocusedAsync(() => AskBeforeReloadingAsync(tab)))),
                        BannerLink(Text["Cluster_Apply_Compare"], EventCallback.Factory.Create(this, () => CompareAsync(tab))),
                    ]);
        }

        return NoticeOfTheReading(tab);
    }

    // Reloading while there is something typed only opens the editor again over the same cluster
    // copy — so it goes through the same question switching tabs does.
    private Task AskBeforeReloadingAsync(ManifestTab tab)
    {
        // A clean tab reloads at once; the empty list makes the question pass straight through.
        IReadOnlyList<ManifestTab> unsaved = tab.Modified ? [tab] : [];
        return AskBeforeDiscardingAsync(unsaved, () =>
        {
            Reload(tab);
            return Task.CompletedTask;
        });
    }
}
