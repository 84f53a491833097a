using System.Globalization;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Primitives.Actions;
using ZenvoMex.Application.Forwarding;
using ZenvoMex.Application.Logs;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Contracts.Forwarding;
using ZenvoMex.Contracts.Logs;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Settings;
using ZenvoMex.Ui.Components.Logs;
using ZenvoMex.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Screens.Cluster;

public sealed partial class ClusterScreen : ComponentBase, IAsyncDisposable, IClusterTabNames, IHandleEvent
{
    #region Logs

    /// <summary>Lists the containers of '<paramref name="tab"/>''s pod, picks the one to show, and starts reading its Log — or starts the workload's Log straight away.</summary>
    private async Task StartTheLogAsync(LogTab tab)
    {
        var connection = Session.Connection;
        if (connection is null) return;

        // A workload tab does not list containers here. Its stream reports the container names and
        // the chosen container itself.
        if (tab.IsWorkload)
        {
            FollowTheLog(tab);
            return;
        }

        // Stop the old stream before the await, so it cannot keep writing into the tab while the
        // containers are being listed.
        StopTheLog(tab);
        tab.Refusal = null;

        try
        {
            var containers = await Dispatcher.QueryAsync(
                new ListPodContainers { Context = connection.Context, Namespace = tab.Namespace, Pod = tab.Name });

            // The tab may have been closed while the containers were being listed. Returning here
            // keeps a removed tab from being filled in or started again.
            if (!_logs.Contains(tab))
                return;

            if (containers.Refusal is not null || containers.Containers.Count == 0)
            {
                tab.Refusal = containers.Refusal;
                Draw(Regions.Log);
                return;
            }

            tab.Containers = containers.Containers;
            // First keep the container already chosen, if it still exists under that name.
            // Otherwise take the first container that is not an init container, else the first
            // one. Containers[0] cannot fail here, because an empty list returned above. Example:
            // with [init "setup", "app"] and no prior choice, "app" is picked.
            tab.Container = containers.Containers.FirstOrDefault(container => container.Name == tab.Container)?.Name
                            ?? containers.Containers.FirstOrDefault(container => !container.IsInit)?.Name
                            ?? containers.Containers[0].Name;
            // Keep reading the previous Log only while the pod still has one. Otherwise fall back
            // to the current Log.
            tab.ReadingPrevious = tab.ReadingPrevious && tab.Previous is not null;

            FollowTheLog(tab);
        }
        catch (Exception exception)
        {
            await DispatchExceptionAsync(exception);
        }
    }

    /// <summary>Starts reading the Log of '<paramref name="tab"/>''s pod, or of all its workload's Pods.</summary>
    private void FollowTheLog(LogTab tab)
    {
        if (!tab.IsWorkload)
            FollowTheLogAsync(tab);
        else
            FollowTheWorkloadLogAsync(tab);
    }

    /// <summary>Reads the Log of one container of '<paramref name="tab"/>''s pod.</summary>
    private async Task FollowTheLogAsync(LogTab tab)
    {
        var context = Session.Connection?.Context;
        var container = tab.Container;
        if (context is null || container is null)
            return;

        StopTheLog(tab);
        tab.Refusal = null;

        var flow = tab.Flow = WhileHere();
        var token = flow.Token;  // Snapshot it — Stop\'s Dispose races a separate `flow.Token` read.
        Draw(Regions.Log);

        var follow = new FollowPodLog
        {
            Context = context,
            Namespace = tab.Namespace,
            Pod = tab.Name,
            Container = container,
            Previous = tab.ReadingPrevious,
            Timestamps = tab.Timestamps,
        };

        try
        {
            // The token stays the snapshot taken above, even after StopTheLog disposes the flow.
            await foreach (var feed in Dispatcher.Stream(new FollowPodLogInto { Follow = follow, Lines = tab.Lines }, token)
                .WithCancellation(token))
            {
                switch (feed)
                {
                    case PodLogRefused refused:
                        tab.Refusal = refused.Refusal;
                        Draw(Regions.Log);
                        break;
                }
            }
        }
        catch (OperationCanceledException) when (flow.IsCancellationRequested)
        {
            // The Log was left on purpose — `StopTheLog` cancelled it
        }
        catch (Exception exception)
        {
            await DispatchExceptionAsync(exception);
        }
    }

    /// <summary>Reads the Log of every one of '<paramref name="tab"/>''s workload's Pods, into one shared Buffer.</summary>
    private async Task FollowTheWorkloadLogAsync(LogTab tab)
    {
        var context = Session.Connection?.Context;
        var kind = tab.Workload;
        if (context is null || kind is null)
            return;

        StopTheLog(tab);
        tab.Refusal = null;
        // Clear the capped notice from an earlier run. The stream reports a new one if the pods
        // are still capped.
        tab.Capped = null;

        var flow = tab.Flow = WhileHere();
        var token = flow.Token;  // Snapshot it — Stop\'s Dispose races a separate `flow.Token` read.
        Draw(Regions.Log);

        var follow = new FollowWorkloadLog
        {
            Context = context,
            Kind = kind,
            Namespace = tab.Namespace,
            Name = tab.Name,
            Container = tab.Container,
            Timestamps = tab.Timestamps,
        };

        try
        {
            await foreach (var feed in Dispatcher.Stream(
                    new FollowWorkloadLogInto { Follow = follow, Lines = tab.Lines, Sources = tab.Sources }, token)
                .WithCancellation(token))
            {
                switch (feed)
                {
                    case WorkloadLogContainers containers:
                        // The workload stream decides which container is followed. The tab takes
                        // on whatever container it reports.
                        tab.Shared = containers.Names;
                        tab.Container = containers.Container;
                        Draw(Regions.Log);
                        continue;
                    case WorkloadPodsCapped capped:
                        tab.Capped = capped;
                        Draw(Regions.Log);
                        continue;
                    case WorkloadLogRefused refused:
                        tab.Refusal = refused.Refusal;
                        Draw(Regions.Log);
                        continue;
                }
            }
        }
        catch (OperationCanceledException) when (flow.IsCancellationRequested)
        {
            // The Log was left on purpose — `StopTheLog` cancelled it
        }
        catch (Exception exception)
        {
            await DispatchExceptionAsync(exception);
        }
    }

    /// <summary>Cancels the Stream Reading '<paramref name="tab"/>''s Log, of a Pod or of a Workload, and disposes it.</summary>
    private static void StopTheLog(LogTab tab)
    {
        // Cancel first, so the reading loop ends through its OperationCanceledException filter.
        // Only then dispose, and clear the field so a second call does nothing.
        tab.Flow?.Cancel();
        tab.Flow?.Dispose();
        tab.Flow = null;
    }

    /// <summary>The '<see cref="LogLines"/>' that keep '<see cref="LogTab.Lines"/>' stamped read here.</summary>
    private LogLines NewLogLines() => new(Time.LocalTimeZone, CultureInfo.CurrentCulture);

    /// <summary>Cancels every Stream Reading one of the open Logs, of a Pod or of a Workload.</summary>
    private void StopEveryLog()
    {
        foreach (var tab in _logs)
            StopTheLog(tab);
    }

    /// <summary>Cancels every Stream Reading and discards every Log there is, on leaving its Cluster.</summary>
    private void CloseEveryLog()
    {
        StopEveryLog();
        _logs.Clear();
        _log = null;
    }

    /// <summary>Brings the Log there already is, on '<paramref name="key"/>', forward.</summary>
    private void SelectLog(string key)
    {
        Only(Regions.LogTabs | Regions.Log);
        // An unknown key leaves the current Log shown.
        _log = _logs.FirstOrDefault(log => log.Key == key) ?? _log;
    }

    /// <summary>Stops reading, and removes, the Log there already is, on '<paramref name="key"/>'.</summary>
    private async Task CloseLogAsync(string key)
    {
        Only(Regions.LogTabs | Regions.Log);

        var tab = _logs.FirstOrDefault(log => log.Key == key);
        if (tab is null)
            return;

        // Shift the keyboard focus off the Tab Close, and onto a Tab that is left, before the Tab comes off
        var toShow = ReferenceEquals(_log, tab) ? NextTo(tab) : _log;
        if (toShow is not null && _logTabs is not null)
            await _logTabs.FocusAsync(toShow.Key);
        else
            await FocusTheStripeButtonAsync("logs");

        // The await above lets other events run. If the tab was already removed meanwhile, do
        // nothing more.
        if (!_logs.Contains(tab))
            return;

        // Taken again — a dispatch may have shown another Log, while the focus moved
        var next = ReferenceEquals(_log, tab) ? NextTo(tab) : _log;

        StopTheLog(tab);
        _logs.Remove(tab);
        _log = next;
    }

    /// <summary>The Log the Screen shows when '<paramref name="tab"/>' is closed — the one to its left, else the one to its right, else nothing at all.</summary>
    private LogTab? NextTo(LogTab tab)
    {
        var at = _logs.IndexOf(tab);
        // A tab at index 0 falls through to its right-hand neighbour. A lone tab yields null,
        // because ElementAtOrDefault returns null past the end.
        return at > 0 ? _logs[at - 1] : _logs.ElementAtOrDefault(at + 1);
    }

    /// <summary>Makes '<paramref name="name"/>' the container whose Log '<paramref name="tab"/>' shows.</summary>
    private void ChooseContainer(LogTab tab, string name)
    {
        Only(Regions.Log);

        // Choosing the container already shown does nothing, so its Lines are kept.
        if (name == tab.Container)
            return;

        StopTheLog(tab);
        tab.Container = name;
        tab.ReadingPrevious = false; // A container that is switched to has not been restarted — its current Log is shown again
        tab.Lines.Clear();

        FollowTheLog(tab);
    }

    /// <summary>Switches '<paramref name="tab"/>' between its current Log and the one its container's previous used to write, and clears what is shown.</summary>
    private void ReadPrevious(LogTab tab, bool previous)
    {
        Only(Regions.Log);

        // Asking for a previous Log that the pod does not have is ignored.
        if (previous == tab.ReadingPrevious || (previous && tab.Previous is null))
            return;

        StopTheLog(tab);
        tab.ReadingPrevious = previous;
        tab.Following |= !previous; // The previous one does not keep on being written, so there is nothing to follow
        tab.Lines.Clear();

        FollowTheLog(tab);
    }

    /// <summary>Switches '<paramref name="tab"/>''s timestamps between shown and not shown, clears the Lines already stamped read, and keeps the change.</summary>
    private Task ShowTimestampsAsync(LogTab tab, bool shown)
    {
        Only(Regions.Log);

        // Lines already read carry the old timestamp setting, so they are cleared and the Log is
        // read again.
        StopTheLog(tab);
        tab.Timestamps = shown;
        tab.Lines.Clear();
        FollowTheLog(tab);

        return KeepTheLogChoicesAsync(choices => choices with { Timestamps = shown });
    }

    /// <summary>Switches '<paramref name="tab"/>''s Lines between wrapping long ones and letting them run past the right edge, and keeps the change.</summary>
    private Task WrapAsync(LogTab tab, bool wrapped)
    {
        Only(Regions.Log);
        // Wrapping changes only how Lines are shown, so the stream keeps running.
        tab.SoftWrap = wrapped;

        return KeepTheLogChoicesAsync(choices => choices with { SoftWrap = wrapped });
    }

    /// <summary>Hands '<paramref name="turn"/>''s Choices to disk, and keeps them before it answers — every Log taken after this reads them — and takes them back if it cannot be saved.</summary>
    private async Task KeepTheLogChoicesAsync(Func<AppLogOptions, AppLogOptions> turn)
    {
        var before = LogChoices;
        var kept = turn(before);
        // The new choices are held in memory before the save is awaited, so a Log started
        // meanwhile already reads them.
        _logChoicesKept = kept;

        try
        {
            await Dispatcher.SendAsync(new SaveDesktopSettingsSection<AppLogOptions>(kept));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Roll back only if no later change has replaced these choices while the save was
            // running. This way a newer choice is never overwritten with an older one.
            if (_logChoicesKept == kept)
                _logChoicesKept = before;

            NotifyError(Text["Cluster_Logs_Unsaved"], exception.Message);
        }
    }

    /// <summary>Whether '<paramref name="failure"/>''s container was restarted, so a previous Log of it may be read.</summary>
    private static bool EndedByRestarting(PodFailureView failure) => TheRestartReasons.Contains(failure.Reason);

    /// <summary>Removes every Line seen into now, so they are not shown again.</summary>
    private void Clear(LogTab tab)
    {
        Only(Regions.Log);
        tab.Lines.Clear();
    }

    /// <summary>Holds '<paramref name="tab"/>''s Log at its bottom — or lets it come back up, to read on, without following it.</summary>
    private void FollowTheEnd(LogTab tab, bool following)
    {
        Only(Regions.Log);
        tab.Following = following;
    }

    /// <summary>Writes '<paramref name="tab"/>''s Log into one file under the Download Directory, and reports where it went.</summary>
    private async Task DownloadAsync(LogTab tab)
    {
        Only(Regions.Log);

        var context = Session.Connection?.Context;
        var container = tab.Container;
        // The Downloading flag stops a second download of the same tab from starting while one is
        // still running.
        if (tab.Downloading || context is null || container is null)
            return;

        tab.Downloading = true;
        Draw(Regions.Log);

        ICommand<PodLogDownload> download = tab.IsWorkload
            ? new DownloadLogLines { Name = tab.Name, Container = container, Lines = tab.Lines }
            : new DownloadPodLog
            {
                Context = context,
                Namespace = tab.Namespace,
                Pod = tab.Name,
                Container = container,
                Previous = tab.ReadingPrevious,
                Timestamps = tab.Timestamps,
            };

        PodLogDownload downloaded;
        try
        {
            // The download is tied to _leaving, so leaving the screen cancels it. That
            // cancellation returns quietly. Any other exception propagates after the finally block
            // has cleared the flag.
            downloaded = await Dispatcher.SendAsync(download, _leaving.Token);
        }
        catch (OperationCanceledException) when (_leaving.IsCancellationRequested)
        {
            return;
        }
        finally
        {
            // The flag is cleared on every path, including failure and cancellation, so the
            // download action is never left blocked.
            tab.Downloading = false;
        }

        // A path means success. A refusal alone is reported as a failure. If neither is set,
        // nothing is shown.
        if (downloaded.Path is { } path)
            Notify(Text["Cluster_Logs_Downloaded", path]);
        else if (downloaded.Refusal is { } refusal)
            NotifyError(Text["Cluster_Logs_Download_Failed", tab.Title], refusal.Message);
    }

    /// <summary>Moves the focus onto the Log, then starts reading '<paramref name="tab"/>''s Log again — from the start, when its container was never picked.</summary>
    private async Task ReadTheLogAgainAsync(LogTab tab)
    {
        // Focus moves to the Log view before the reading starts again.
        if (_logView is not null)
            await _logView.FocusAsync();

        // A pod tab with no container chosen has never listed its containers, so it goes back
        // through the container listing. A workload tab skips the listing and starts its own
        // stream.
        if (tab.Container is null)
        {
            StartTheLogAsync(tab);
            return;
        }

        tab.Lines.Clear();
        FollowTheLog(tab);
    }

    /// <summary>The notice shown over '<paramref name="tab"/>''s Log — why it cannot be read, or that only some of a Workload's Pods are followed.</summary>
    private RenderFragment? NoticeOf(LogTab tab)
    {
        var retry = BannerLink(Text["Cluster_Retry"], EventCallback.Factory.Create(this, () => ReadTheLogAgainAsync(tab)));

        // Order matters. The workload NotFound arm must come before the general NotFound arm. The
        // capped notice only shows when there is no refusal.
        return tab.Refusal?.Kind switch
        {
            PodLogRefusalKind.ContainerNotYetStarted => InlineBanner(
                BannerKind.Info,
                Text["Cluster_Logs_NotStarted", tab.Container ?? tab.Title],
                null,
                [retry]),
            PodLogRefusalKind.Forbidden => InlineBanner(
                BannerKind.Info,
                Text["Cluster_Logs_Forbidden", tab.Title],
                null,
                []),
            PodLogRefusalKind.NotFound when tab.IsWorkload => InlineBanner(
                BannerKind.Info,
                Text["Cluster_Logs_WorkloadNotFound", tab.Title],
                null,
                []),
            PodLogRefusalKind.NotFound => InlineBanner(
                BannerKind.Info,
                Text["Cluster_Logs_NotFound", tab.Title],
                null,
                []),
            not null => InlineBanner(
                BannerKind.Warning,
                Text["Cluster_Logs_Failed", tab.Title],
                tab.Refusal.Message,
                [retry]),
            null when tab.Capped is { IsCapped: true } capped => InlineBanner(
                BannerKind.Info,
                Text["Cluster_Logs_Capped", capped.Shown, capped.Total],
                null,
                [],
                new Dictionary<string, object?> { ["data-shown"] = capped.Shown, ["data-total"] = capped.Total }),
            null => null,
        };
    }

    #endregion
    #region Resources

    /// <summary>The empty-State wording of '<paramref name="tab"/>' — scoped to its Namespace, when it has one.</summary>
    private LocalizedString EmptyTextOf(ResourceTab tab) =>
        tab.Namespace is { } @namespace
            ? Text["Cluster_Empty_InNamespace", KindLabel(tab.Kind.Name), @namespace]
            : Text["Cluster_Empty_InCluster", KindLabel(tab.Kind.Name)];

    private RenderFragment? NoticeOf(ResourceTab tab)
    {
        if (tab.Refusal is not { } refusal)
            return null;

        var kind = KindLabel(tab.Kind.Name);
        return refusal.Kind switch
        {
            ResourceListRefusalKind.Forbidden => InlineBanner(
                BannerKind.Info,
                tab.Namespace is { } forbidden
                    ? Text["Cluster_Forbidden_InNamespace", kind, forbidden]
                    : Text["Cluster_Forbidden_InCluster", kind],
                null,
                []),
            _ => InlineBanner(
                BannerKind.Warning,
                refusal.Kind == ResourceListRefusalKind.NotServed
                    ? Text["Cluster_NotServed", kind]
                    : Text["Cluster_Failed", kind],
                refusal.Message,
                [BannerLink(Text["Cluster_Retry"], EventCallback.Factory.Create(this, () => Follow(tab)))]),
        };
    }

    /// <summary>A message inline in its Place — the Banner, with only the given Actions of its own.</summary>
    private static RenderFragment InlineBanner(
        BannerKind kind,
        LocalizedString text,
        string? detail,
        IReadOnlyList<RenderFragment> actions,
        IReadOnlyDictionary<string, object?>? numbers = null) => builder =>
    {
        // The sequence numbers are fixed, so the renderer can diff this Banner across draws.
        builder.OpenComponent<Banner>(0);
        builder.AddAttribute(1, "data-message", text.Name);
        // The numbers are only added for the capped notice, as data attributes. The other notices
        // pass null.
        builder.AddMultipleAttributes(2, numbers);
        builder.AddComponentParameter(3, nameof(Banner.Kind), kind);
        builder.AddComponentParameter(4, nameof(Banner.Inline), true);
        builder.AddComponentParameter(5, nameof(Banner.Text), text.Value);
        builder.AddComponentParameter(6, nameof(Banner.Detail), detail);

        // The Actions parameter is left unset when there are no actions, so the Banner gets no
        // empty actions area.
        if (actions.Count > 0)
            builder.AddComponentParameter(7, nameof(Banner.Actions), (RenderFragment)(links =>
            {
                foreach (var action in actions)
                    links.AddContent(8, action);
            }));

        builder.CloseComponent();
    };

    /// <summary>A link among a Banner's Actions, labelled '<paramref name="label"/>', that calls '<paramref name="onClick"/>'.</summary>
    private static RenderFragment BannerLink(LocalizedString label, EventCallback onClick) => builder =>
    {
        builder.OpenComponent<Link>(0);
        builder.AddAttribute(1, "data-action", label.Name);
        builder.AddComponentParameter(2, nameof(Link.Label), label.Value);
        builder.AddComponentParameter(3, nameof(Link.OnClick), onClick);
        builder.CloseComponent();
    };

    /// <summary>The shown name of '<paramref name="category"/>'.</summary>
    private string CategoryLabel(ResourceCategory category) => KindLabels.Category(Text, category);

    /// <summary>The shown label of the Kind named '<paramref name="name"/>', else that name itself.</summary>
    private string KindLabel(string name) => _known.Labels.GetValueOrDefault(name) ?? name;

    #endregion

    /// <summary>Draws only the Regions the Handler marked — all of them, when it marked none — and draws them again once its task completes later.</summary>
    Task IHandleEvent.HandleEventAsync(EventCallbackWorkItem callback, object? arg)
    {
        // Clear the marks before the handler runs. Only the Only calls it makes before its first
        // await are counted. If it made none, every region is drawn.
        _onlyThese = null;
        var handled = callback.InvokeAsync(arg);
        var ours = _onlyThese ?? Regions.All;
        _onlyThese = null;
        Draw(ours);

        // A handler still running, or one that faulted, is drawn again once it completes. A fault
        // is rethrown to the caller by the await in DrawOnceCompletedAsync.
        return handled.Status is not (TaskStatus.RanToCompletion or TaskStatus.Canceled)
            ? DrawOnceCompletedAsync(handled, ours)
            : Task.CompletedTask;
    }

    /// <summary>Marks '<paramref name="regions"/>' among the ones the current Event draws.</summary>
    private void Only(Regions regions)
    {
        // Marks add up across calls within one event. Only(Regions.None) still leaves a non-null
        // value, so nothing is drawn by default. The Within overloads for a tab use this so that
        // only the tab itself is drawn.
        _onlyThese = (_onlyThese ?? Regions.None) | regions;
    }

    /// <summary>Runs '<paramref name="change"/>', marking '<paramref name="regions"/>' to be drawn after it.</summary>
    private void Within(Regions regions, Action change)
    {
        Only(regions);
        change();
    }

    /// <summary>Runs '<paramref name="handle"/>', marking '<paramref name="regions"/>' to be drawn after it.</summary>
    private Task Within(Regions regions, Func<Task> handle)
    {
        Only(regions);
        return handle();
    }

    /// <summary>Runs '<paramref name="change"/>', then draws only '<paramref name="tab"/>'.</summary>
    private void Within(ClusterTab tab, Action change)
    {
        change();
        // Marking None after the change means HandleEventAsync draws no region. Only the tab below
        // is drawn.
        Only(Regions.None);
        Draw(tab);
    }

    /// <summary>Runs '<paramref name="handle"/>', then draws only '<paramref name="tab"/>'.</summary>
    private Task Within(ClusterTab tab, Func<Task> handle)
    {
        var turn = handle();
        Only(Regions.None);
        Draw(tab);
        return turn;
    }

    /// <summary>Re-makes the markup of '<paramref name="regions"/>' — marking only what changed, so the Framework changes only them. Every Place renders its own state object; bumping a Region's render tick is all it takes to make it render again.</summary>
    private void Draw(Regions regions)
    {
        // Top and Status are given new views rather than ticks. Status may skip its update
        // altogether when nothing it shows has changed.
        if ((regions & Regions.Top) != 0)
            DrawTheTop();

        Raise(regions, Regions.Banner, _bannerRegion);
        Raise(regions, Regions.Center, _centerRegion);

        if ((regions & Regions.Status) != 0)
            DrawTheStatus();

        Raise(regions, Regions.Overlays, _overlaysRegion);
        Raise(regions, Regions.Tree, _treeRegion);
        Raise(regions, Regions.LogTabs, _logTabsRegion);
        Raise(regions, Regions.Log, _logRegion);
        Raise(regions, Regions.TerminalTabs, _terminalTabsRegion);
        Raise(regions, Regions.Terminals, _terminalsRegion);

        if ((regions & Regions.Analysis) != 0)
            DrawTheFindings();

        // Tabs are drawn one by one, so tabs that are not in view are only marked as owing a draw.
        if ((regions & Regions.Tabs) != 0)
            foreach (var open in _open)
                Draw(open);
    }

    /// <summary>Gives the Top the current Connection, the current Namespace, and whether the Context can be switched right now.</summary>
    private void DrawTheTop() => _topRegion.Set(new TopView(Session.Connection, Session.Namespace, Switchable));

    /// <summary>Gives the Status the current '<see cref="Breadcrumb"/>' and '<see cref="Widgets"/>', unless nothing they show has changed.</summary>
    private void DrawTheStatus()
    {
        var forwards = Forwards;
        // This key is compared instead of the list itself. It starts from the count and folds in
        // each forward's id hash and connection count, and unchecked lets it wrap on overflow.
        // Example: one forward with id hash 5 and 2 connections gives 1*31+5+2 = 38.
        var forwardsKey = (long)forwards.Count;
        foreach (var forward in forwards)
            unchecked { forwardsKey = forwardsKey * 31L + forward.Id.GetHashCode() + forward.Connections; }

        var of = (Session.Connection, Selected, forwardsKey, (object)_contexts);
        var breadcrumb = Breadcrumb;
        var widgets = Widgets;

        var held = _statusOf;
        // Same Resource, Port-forwardings, and Kubeconfigs — and this same Screen so the Kind words in the Breadcrumb agree with it: the Status has nothing of this to carry, so it does not run again until something of it does
        if (of.Item1 == held.Item1
            && ReferenceEquals(of.Item2, held.Item2)
            && of.Item3 == held.Item3
            && ReferenceEquals(of.Item4, held.Item4)
            && SaysTheSame(breadcrumb, _statusRegion.Value.Breadcrumb)
            && SaysTheSame(widgets, _statusRegion.Value.Widgets))
            return;

        _statusOf = of;
        _statusRegion.Set(new StatusView(breadcrumb, widgets));
    }

    private static bool SaysTheSame(
        IReadOnlyList<StatusBarEntry> entries,
        IReadOnlyList<StatusBarEntry> held)
        => entries.Count == held.Count
           && !entries.Where((entry, at) => entry.Key != held[at].Key || entry.Text != held[at].Text).Any();

    /// <summary>Makes the markup of '<paramref name="tab"/>' again right now — or owes it, while '<paramref name="tab"/>' is drawn in nothing at all.</summary>
    private static void Draw(ClusterTab tab)
    {
        // A Tab drawn in nothing at all — until it is drawn again, its markup does not need remaking — and what it owes is made once it is
        if (!tab.InView)
        {
            tab.DrawDue = true;
            return;
        }

        tab.DrawDue = false;
        // Bumping the tab's tick is what makes its markup render again.
        tab.Drawn.Update(Next);
    }

    /// <summary>Re-makes the markup of every Place — only the ones that changed are changed on screen.</summary>
    private void DrawAll() => Draw(Regions.All);

    /// <summary>Takes '<paramref name="region"/>' along, when '<paramref name="regions"/>' ask for it.</summary>
    private static void Raise(Regions regions, Regions region, ObservedState<long> state)
    {
        // Each region renders again when its tick rises, so raising is just adding one.
        if ((regions & region) != 0)
            state.Update(Next);
    }

    private static long Next(long drawn) => drawn + 1;

    /// <summary>Re-makes the markup of '<paramref name="regions"/>' once '<paramref name="handled"/>' comes to an end, unless this Screen comes to an end before that happens.</summary>
    private async Task DrawOnceCompletedAsync(Task handled, Regions regions)
    {
        try
        {
            await handled;
        }
        catch (Exception) when (handled.IsCanceled)
        {
            return;
        }

        // Skip the draw if the screen was disposed while the handler was still running.
        if (!_disposed)
            Draw(regions);
    }
}
