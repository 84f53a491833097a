#pragma warning disable CS0109
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Ui.Components.Updates;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Tabs;
using Jalronor.Sdk.Ui.Components.Terminals;
using ZenvoMex.Application.Logs;
using ZenvoMex.Application.Recommendations;
using ZenvoMex.Application.Resources;
using ZenvoMex.Application.Terminals;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Logs;
using ZenvoMex.Contracts.Recommendations;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Contracts.Terminals;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Ui.Components.Tables;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZenvoMex.Ui.Screens.Cluster;

public sealed partial class ClusterScreen : ComponentBase, IAsyncDisposable, IClusterTabNames
{
    // ----- Render fragments -----

    /// <summary>
    /// Treats the next outcome a failure's request watched for, heard as the failure arrived. Tells
    /// it, or keeps it for the next gathering that is already on its way, while the time or that
    /// gathering's failures are still sweeping past; otherwise makes the gathering to do so.
    /// </summary>
    private void Hear(HeardFailure heard)
    {
        if (heard.Watch.IsCancellationRequested)
        {
            return;
        }

        var now = Time.GetUtcNow();
        // A failure is held while the interval since the last telling runs, and also while earlier
        // ones are still held, so failures are told in the order they arrived.
        if (now < _failuresGatheredUntil || !_failuresHeard.Value.IsEmpty)
        {
            // Waiting already: this gathering, or one due at _failuresGatheredUntil, is to treat it.
            _failuresHeard.Update(waiting => waiting.Add(heard));
            return;
        }

        // Only a failure that was actually told starts the interval; one that Tell declines leaves
        // the next failure free to be told at once.
        if (Tell(heard.Failure))
        {
            _failuresGatheredUntil = now + ChangeInterval;
        }
    }

    /// <summary>
    /// Renders AfterDrawn so that the callback runs once the markup it follows has been drawn.
    /// </summary>
    private static RenderFragment After(Func<Task> then) => builder =>
    {
        builder.OpenComponent<AfterDrawn>(0);
        builder.AddComponentParameter(1, nameof(AfterDrawn.Then), then);
        builder.CloseComponent();
    };

    private RenderFragment HeardOf(ImmutableList<HeardFailure> heard) => builder =>
    {
        builder.OpenComponent<PodFailuresHeard>(0);
        builder.AddComponentParameter(1, nameof(PodFailuresHeard.Heard), heard);
        builder.AddComponentParameter(2, nameof(PodFailuresHeard.Tell), (Action<ImmutableList<HeardFailure>>)TellTheFailures);
        builder.CloseComponent();
    };

    /// <summary>Tells every watched gathering their outcome and waits the next one out <see cref="ChangeInterval"/>.</summary>
    private void TellTheFailures(ImmutableList<HeardFailure> heard)
    {
        foreach (var each in heard)
        {
            // A failure whose request stopped watching while it was held is dropped without being
            // told.
            if (!each.Watch.IsCancellationRequested)
            {
                Tell(each.Failure);
            }
        }

        // The interval starts again after every batch, even when none of it was told because all
        // were cancelled.
        _failuresGatheredUntil = Time.GetUtcNow() + ChangeInterval;
        // Removes from the front exactly the failures just told; any heard meanwhile were added at
        // the end and stay held. If the list is shorter than that, it was changed elsewhere and is
        // left as it is.
        _failuresHeard.Update(waiting => waiting.Count >= heard.Count ? waiting.RemoveRange(0, heard.Count) : waiting);
    }

    // ----- OVERLAYS: rightsizing compare, recommendation details -----

    private Task ApplyTheRecommendationOfAsync(FindingView? finding) =>
        finding?.Recommendation is { } recommendation && finding.Namespace is { } space
            ? CompareTheRecommendationAsync(new Rightsizing
            {
                Workload = new WorkloadReference
                {
                    Kind = finding.Kind,
                    Namespace = space,
                    Name = finding.Name,
                },
                Containers = [recommendation],
            })
            : Task.CompletedTask;

    private Task ApplyTheRecommendationsAsync(MetricsTab tab,
        IReadOnlyList<RecommendationView> containers) =>
        CompareTheRecommendationAsync(new Rightsizing
        {
            Workload = tab.Workload,
            Containers = containers,
        });

    /// <summary>
    /// Opens the live-manifest comparison of <paramref name="rightsizing"/>: the workload's manifest
    /// in that cluster, its requests and limits changed to the recommendation, before any of it is
    /// applied. One comparison runs at a time.
    /// </summary>
    private Task CompareTheRecommendationAsync(Rightsizing rightsizing)
    {
        // Nothing to compare without a cluster, while another comparison is open, or with no
        // containers to change.
        if (Session.Connection is null || _comparing is not null || rightsizing.Containers.Count == 0)
        {
            // With no connection, an open comparison, or no containers, nothing opens and
            // _comparing is left as it was.
            return Task.CompletedTask;
        }

        var comparing = new Comparing
        {
            Rightsizing = rightsizing,
            Yaml = string.Empty,
            Kind = rightsizing.Workload.Kind,
            Name = rightsizing.Workload.Name,
        };
        _comparing = comparing;
        return CompareTheRightsizedManifestAsync(comparing, rightsizing, changed: false);
    }

    /// <summary>
    /// Fills in <paramref name="comparing"/>: the live manifest changed to <paramref name="rightsizing"/>'s
    /// recommendation, and the preview of applying it beside the live version.
    /// <paramref name="changed"/> says it is taken again because the live manifest changed
    /// meanwhile, which the comparison then warns of.
    /// </summary>
    private async Task CompareTheRightsizedManifestAsync(Comparing comparing,
        Rightsizing rightsizing, bool changed)
    {
        if (Session.Connection is not { } connection)
        {
            return;
        }

        // Every result field is cleared first, so a retake after a change never shows the earlier
        // preview, refusal or warning while the new queries run.
        comparing.Before = null;
        comparing.After = null;
        comparing.Refusal = null;
        comparing.RefusalMessage = null;
        comparing.Detail = null;
        comparing.Warning = null;
        comparing.WarningMessage = null;
        Draw(Regions.Overlays);

        var workload = rightsizing.Workload;
        var rightsized = await Dispatcher.QueryAsync(
            new GetRightsizedManifest
            {
                Context = connection.Context,
                Workload = workload,
                Containers = rightsizing.Containers,
            },
            CancellationToken.None);

        // The comparison may have been closed or replaced during the query; writing into a stale
        // one would show results on an overlay no longer open.
        if (_comparing != comparing)
        {
            return;
        }

        if (rightsized.Refusal is { } manifestRefusal)
        {
            Refuse(comparing, Text["Cluster_Rightsize_Unread", workload.Kind, workload.Name],
                manifestRefusal.Message);
            return;
        }

        comparing.Yaml = rightsized.Yaml;
        comparing.Resource = rightsized.Resource;
        var preview = await Dispatcher.QueryAsync(
            new PreviewResourceApplication
            {
                Context = connection.Context,
                Resource = rightsized.Resource,
                Yaml = rightsized.Yaml,
            },
            CancellationToken.None);

        // The same check again after the preview query, for the same reason.
        if (_comparing != comparing)
        {
            return;
        }

        if (preview.Refusal is { } refusal)
        {
            var (said, detail) = Said(workload.Name, refusal);
            Refuse(comparing, said, detail);
            return;
        }

        comparing.Before = preview.Current;
        comparing.After = preview.Result;
        comparing.Version = preview.Version;
        comparing.Taken = preview.Taken;
        var warnings = WarningsOf(rightsized, preview.Taken, changed);
        // Warning holds the localized texts and WarningMessage their resource names, each joined
        // by one space in the same order; both are null when there are no warnings.
        comparing.Warning = warnings.Count == 0
            ? null
            : string.Join(' ', warnings.Select(warning => warning.Value));
        comparing.WarningMessage = warnings.Count == 0
            ? null
            : string.Join(' ', warnings.Select(warning => warning.Name));
    }

    /// <summary>Said in place of the comparison the result would have filled.</summary>
    private static void Refuse(Comparing comparing, LocalizedString said, string detail)
    {
        comparing.Refusal = said.Value;
        comparing.RefusalMessage = said.Name;
        comparing.Detail = detail;
    }

    /// <summary>
    /// The warnings in force about applying <paramref name="rightsized"/>'s result: that its target
    /// changed since it was computed, that other field managers own fields it sets, that an HPA
    /// drives it on utilization and would act on the answer, and that applying it recreates the pods.
    /// </summary>
    private List<LocalizedString> WarningsOf(RightsizedManifest rightsized,
        IReadOnlyList<ResourceFieldConflict> taken, bool changed)
    {
        var warnings = new List<LocalizedString>();
        if (changed)
        {
            warnings.Add(Text["Cluster_Rightsize_Changed"]);
        }

        if (taken.Count > 0)
        {
            warnings.Add(Text["Cluster_Compare_Taken", ConflictsOf(taken)]);
        }

        warnings.AddRange(rightsized.UtilizationAutoscalers
            .Select(autoscaler => Text["Cluster_Rightsize_Autoscaler", autoscaler]));

        if (rightsized.RecreatesPods)
        {
            warnings.Add(Text["Cluster_Rightsize_Recreates"]);
        }

        return warnings;
    }

    /// <summary>Applies the recommendation the comparison is showing, then reads everything once more.</summary>
    private async Task ApplyTheRecommendationAsync(Comparing comparing, Rightsizing rightsizing)
    {
        // Applying guards against a second click starting a second apply while the first is in
        // flight.
        if (Session.Connection is not { } connection || comparing.Resource is not { } resource
            || comparing.Applying)
        {
            return;
        }

        comparing.Applying = true;
        Draw(Regions.Overlays);

        ResourceApplication application;
        try
        {
            // With fields owned by other field managers, a plain apply would be refused; the
            // forced apply takes those fields, which the Taken warning told of beforehand.
            application = comparing.Taken.Count > 0
                ? await Dispatcher.SendAsync(
                    new ForceApplyResourceManifest
                    {
                        Context = connection.Context,
                        Resource = resource,
                        Yaml = comparing.Yaml,
                        Version = comparing.Version,
                    },
                    CancellationToken.None)
                : await Dispatcher.SendAsync(
                    new ApplyResourceManifest
                    {
                        Context = connection.Context,
                        Resource = resource,
                        Yaml = comparing.Yaml,
                        Version = comparing.Version,
                    },
                    CancellationToken.None);
        }
        finally
        {
            comparing.Applying = false;
        }

        // Applying is cleared before this check, so a comparison closed meanwhile is left with
        // Applying false and can be applied again if reopened.
        if (_comparing != comparing)
        {
            return;
        }

        var workload = rightsizing.Workload;
        switch (application.Refusal)
        {
            // Changed and Conflict are answered by computing again from the current
            // manifest with the change warning, instead of refusing.
            case { Kind: ResourceApplyRefusalKind.Changed
                       or ResourceApplyRefusalKind.Conflict }:
                // The live manifest moved on, or another field manager took a field, while the
                // comparison was on screen: compute it again from the manifest as it is now.
                await CompareTheRightsizedManifestAsync(comparing, rightsizing, changed: true);
                return;
            case { } refusal:
                {
                    var (said, detail) = Said(workload.Name, refusal);
                    Refuse(comparing, said, detail);
                    return;
                }
        }

        // Cleared before the reads below so a new comparison can open as soon as this one is
        // applied.
        _comparing = null;
        Notify(Text["Cluster_Rightsize_Applied", workload.Name]);

        // Reads again only those metrics tables that are for the rightsized workload.
        foreach (var tab in Tabs.OfType<MetricsTab>().Where(tab => tab.Workload == workload))
        {
            ReadTheMetricsNow(tab);
        }
        AnalyzeAgain();
    }

    #region TERMINAL TABS: opening, the resize handshake, the transcripts

    /// <summary>The open terminal tabs' headers, in the order they were opened.</summary>
    private IReadOnlyList<HeaderTabItem> TerminalTabs =>
        ItemsOf(_terminals, tab => tab.Key, tab => new HeaderTabItem
        {
            Key = tab.Key,
            Label = tab.Title,
            Title = Text["Cluster_Terminal_Title", tab.Pod, tab.Container, tab.Namespace],
        }, ref _terminalTabItems);

    /// <summary>The open terminals still running on the node.</summary>
    private int LiveTerminals
    {
        get
        {
            var live = 0;
            foreach (var tab in _terminals)
            {
                if (tab.IsLive)
                {
                    live++;
                }
            }
            return live;
        }
    }

    /// <summary>
    /// Only the Pods table offers opening a terminal of a row; any other kind's table gets none.
    /// </summary>
    private EventCallback<ResourceTerminal> TerminalOf(ResourceTab tab) =>
        tab.Kind.Name == ThePods
            ? EventCallback.Factory.Create<ResourceTerminal>(this, OpenTerminalAsync)
            : default;

    /// <summary>
    /// The name of every regular container a pod's row offers a terminal of, in the order the
    /// node lists them. Empty with no cluster selected or for a row with no namespace.
    /// </summary>
    private async Task<IReadOnlyList<string>> TerminalContainersAsync(ResourceSummaryView row)
    {
        if (Session.Connection is not { } connection || row.Namespace is not { } space)
        {
            return Array.Empty<string>();
        }

        var containers = await Dispatcher.QueryAsync(
            new ListPodContainers { Context = connection.Context, Namespace = space, Pod = row.Name },
            CancellationToken.None);
        // Only regular containers are listed, in the order the node returns them; the list is
        // empty when the query lists none.
        var names = new List<string>(containers.Containers.Count);
        foreach (var container in containers.Containers)
        {
            if (!container.IsInit)
            {
                names.Add(container.Name);
            }
        }
        return names;
    }

    /// <summary>
    /// Opens a terminal of the pod the row names, in the named container or, asking none, its first
    /// container that is running (the pod's first regular one when none is), and shows it. Refused
    /// when the node cannot be asked of the pod now (gone, or not yet scheduled) or names no
    /// container.
    /// </summary>
    private async Task OpenTerminalAsync(ResourceTerminal request)
    {
        // Cannot open anything with no cluster selected; the Control column offers one only of a
        // known namespaced pod row under one.
        if (Session.Connection is not { } connection || request.Row.Namespace is not { } space)
        {
            return;
        }

        var container = request.Container;
        if (container is null)
        {
            var containers = await Dispatcher.QueryAsync(
                new ListPodContainers { Context = connection.Context, Namespace = space, Pod = request.Row.Name },
                CancellationToken.None);
            if (containers.Refusal is { } refusal)
            {
                NotifyError(Text["Cluster_Terminal_Failed", request.Row.Name], refusal.Message);
                return;
            }

            string? first = null;
            foreach (var each in containers.Containers)
            {
                if (each.IsInit)
                {
                    continue;
                }
                first ??= each.Name;
                if (each.State == PodContainerState.Running)
                {
                    container = each.Name;
                    break;
                }
            }
            // When no regular container is running, the pod's first regular container is chosen;
            // init containers are never offered.
            container ??= first;
            if (container is null)
            {
                // A pod with no regular containers: nothing of it to open a terminal of.
                NotifyError(Text["Cluster_Terminal_Failed", request.Row.Name],
                    Text["Cluster_Terminal_NoContainer"]);
                return;
            }
        }

        OpenTerminalIn(space, request.Row.Name, container);
    }

    /// <summary>
    /// Opens and shows a terminal tab for that container of that pod, not yet fitted to a window
    /// (its shell starts at <see cref="ResizeTerminalAsync"/>'s first fit), numbered after any
    /// already opened of the same container.
    /// </summary>
    private void OpenTerminalIn(string space, string pod, string container)
    {
        Show("terminal");

        // Number counts the tabs already open for the same namespace, pod and container, so the
        // first gets 0, the second 1, and so on; closing one can make a later number repeat.
        var number = 0;
        foreach (var each in _terminals)
        {
            if (each.Namespace == space && each.Pod == pod && each.Container == container)
            {
                number++;
            }
        }
        var tab = new TerminalTab { Namespace = space, Pod = pod, Container = container, Number = number };
        _terminals.Add(tab);
        _terminal = tab;
    }

    /// <summary>
    /// One terminal tab learning the size a window could show it at, through the Desktop UI's fit
    /// of its cells. The first one may start the terminal, at the size the window fits; any later
    /// one resizes the running shell to that size.
    /// </summary>
    private async Task ResizeTerminalAsync(TerminalTab tab, Jalronor.Sdk.Ui.Components.Terminals.TerminalSize fitted)
    {
        Only(Regions.Terminals);

        var size = new ZenvoMex.Contracts.Terminals.TerminalSize
        {
            Columns = fitted.Columns,
            Rows = fitted.Rows,
        };
        tab.Size = size;

        // A tab asked to take focus before its view was ready takes it now.
        if (tab.Focusing && tab.View is { } view)
        {
            tab.Focusing = false;
            await view.FocusAsync();
        }

        // A running shell is resized; a tab with no shell starts only when it is not already
        // starting, has not ended and has no refusal, so an ended or refused tab waits for
        // ReopenAsync.
        if (tab.Shell is { } shell)
        {
            await TellAsync(tab, new ResizePodTerminal { Terminal = shell, Size = size });
        }
        else if (!tab.Opening && !tab.Ended && tab.Refusal is null)
        {
            await StartTheTerminalAsync(tab);
        }
    }

    /// <summary>
    /// Books <paramref name="command"/> onto the shell's own node requests, after every request
    /// already booked for it, so commands to one shell are sent one after the other, in order.
    /// </summary>
    private Task TellAsync(TerminalTab tab, ICommand command)
    {
        // Each command is chained after the tab's previous one, so resizes and typed text reach
        // the shell in the order they were given even when sends overlap.
        var told = TellAfterAsync(tab.Told, command);
        tab.Told = told;
        return told;
    }

    private async Task TellAfterAsync(Task before, ICommand command)
    {
        try
        {
            // An earlier command's failure is not passed on, so one failed send does not stop
            // every later command to the shell.
            await before;
        }
        catch (Exception)
        {
            // Judged when it was told; this one asks of the shell as it is then.
        }

        await Dispatcher.SendAsync(command, CancellationToken.None);
    }

    /// <summary>
    /// Starts the node's shell for a tab's pod container, sized to the window, then reads it into the
    /// tab for as long as the shell lives. A tab the user closed meanwhile has the shell that did
    /// open ended; one whose shell could not open records why.
    /// </summary>
    private async Task StartTheTerminalAsync(TerminalTab tab)
    {
        // Without a fitted size there is nothing to open the shell at; a live tab already has its
        // shell.
        if (Session.Connection is not { } connection || tab.Size is not { } size || tab.IsLive)
        {
            return;
        }

        tab.Opening = true;
        tab.Ended = false;
        tab.ExitCode = null;
        tab.Refusal = null;
        PodTerminalStart started;
        try
        {
            started = await Dispatcher.SendAsync(
                new StartPodTerminal
                {
                    Context = connection.Context,
                    Namespace = tab.Namespace,
                    Pod = tab.Pod,
                    Container = tab.Container,
                    Size = size,
                },
                CancellationToken.None);
        }
        finally
        {
            // Opening is cleared even when the send throws, otherwise ResizeTerminalAsync would
            // never try to start the tab again.
            tab.Opening = false;
        }

        // The start ran without cancellation, so it can finish after the tab was closed or the
        // screen released; a shell it opened then has no tab to end it, so it is ended here rather
        // than left running on the node.
        if (_disposed || !_terminals.Contains(tab))
        {
            if (started.Terminal is { } orphan)
            {
                await EndTheShellAsync(orphan);
            }

            return;
        }

        if (started.Terminal is not { } shell)
        {
            tab.Refusal = started.Refusal;
            return;
        }

        var reading = new CancellationTokenSource();
        tab.Shell = shell;
        tab.Reading = reading;
        // Reading is not awaited so the start returns once the shell exists; the token lets
        // closing or reopening stop this read without the read marking the tab ended.
        _ = ReadTheTerminalAsync(tab, shell, reading.Token);

        // A fit that settled while the opening was still in flight already refused a tell for a
        // shell that did not yet exist; the size that is on the tab is the one the shell opened at,
        // but a window that moved again meanwhile is one more fit.
        if (tab.Size is { } newer && newer != size)
        {
            await TellAsync(tab, new ResizePodTerminal { Terminal = shell, Size = newer });
        }
    }

    /// <summary>
    /// Feeds the tab its shell's output until the shell ends, then notes the end and its exit code,
    /// if the tab still runs that shell.
    /// </summary>
    private async Task ReadTheTerminalAsync(TerminalTab tab, Guid shell, CancellationToken reading)
    {
        int? code = null;
        try
        {
            // Only this shell's own output and end.
            var follow = new FollowPodTerminalInto { Terminal = shell, Feed = tab.Feed };
            // The stream ends when the shell ends; the last item's exit code is the one kept, and
            // it stays null when the stream yields nothing.
            await foreach (var ended in Dispatcher.Stream(follow, reading).WithCancellation(reading))
            {
                code = ended.ExitCode;
            }
        }
        catch (OperationCanceledException) when (reading.IsCancellationRequested)
        {
            // The shell asked to be closed (the Close button, or the screen's own release), or a
            // new shell replaced it first: the tab records no end of its own.
            return;
        }
        catch (Exception)
        {
            // The output stream failed (the connection dropped, say): the shell is taken as ended,
            // with the exit code last seen, if any.
        }

        // The tab's state is changed on the renderer's context, since the read continues off it.
        await InvokeAsync(() =>
        {
            // Only while the tab still runs this shell.
            if (tab.Shell != shell)
            {
                return;
            }

            tab.Shell = null;
            tab.Reading = null;
            tab.Ended = true;
            tab.ExitCode = code;
            if (!_disposed)
            {
                Draw(Regions.Terminals);
            }
        });
    }

    private Task TypeAsync(TerminalTab tab, string text)
    {
        Only(Regions.None);

        return tab.Shell is not { } shell
            ? Task.CompletedTask
            : TellAsync(tab, new TypeIntoPodTerminal { Terminal = shell, Text = text });
    }

    private async Task ReopenAsync(TerminalTab tab)
    {
        // Clearing Ended and Refusal first lets later fits start the shell if this start returns
        // early for lack of a size.
        tab.Ended = false;
        tab.Refusal = null;

        if (tab.View is { } view)
        {
            await view.FocusAsync();
        }

        await StartTheTerminalAsync(tab);
    }

    /// <summary>Shows the open terminal tab with <paramref name="key"/>.</summary>
    private void SelectTerminal(string key)
    {
        // The tab headers and the terminal panel.
        Only(Regions.TerminalTabs | Regions.Terminals);

        _terminal = TerminalOf(key) ?? _terminal;
    }

    private TerminalTab? TerminalOf(string key)
    {
        foreach (var tab in _terminals)
        {
            if (tab.Key == key)
            {
                return tab;
            }
        }

        return null;
    }

    /// <summary>
    /// Closes the tab with <paramref name="key"/>: shows another open one, or focuses the Terminal
    /// stripe button when none is left, and ends the tab's shell if one is still running.
    /// </summary>
    private async Task CloseTerminalAsync(string key)
    {
        // Only the terminal tabs and their panel change.
        Only(Regions.TerminalTabs | Regions.Terminals);

        if (TerminalOf(key) is not { } tab)
        {
            return;
        }

        // The tab to show next is found before the focus moves, so the focus goes where the panel
        // will switch.
        var next = ReferenceEquals(_terminal, tab)
            ? NextTo(tab)
            : _terminal;
        // The keyboard focus first goes to the tab that takes the closed one's place, or to the
        // Terminal stripe button once the last is gone, before the tab leaves.
        if (next is not null && _terminalTabs is not null)
        {
            await _terminalTabs.FocusAsync(next.Key);
        }
        else
        {
            await FocusTheStripeButtonAsync("terminal");
        }

        // Closed meanwhile, while the focus moved.
        if (!_terminals.Contains(tab))
        {
            return;
        }

        // Worked out again after the awaits, since the tab list or the shown tab may have changed
        // while the focus moved.
        var open = ReferenceEquals(_terminal, tab)
            ? NextTo(tab)
            : _terminal;
        _terminals.Remove(tab);
        _terminal = open;
        await EndTheTerminalAsync(tab);
    }

    /// <summary>The open terminal tab right before <paramref name="tab"/>, or after it when it is the first.</summary>
    private TerminalTab? NextTo(TerminalTab tab)
    {
        var index = _terminals.IndexOf(tab);
        // For tabs A, B, C, closing B shows A and closing A shows B; closing the only tab leaves
        // none.
        return index > 0
            ? _terminals[index - 1]
            : index + 1 < _terminals.Count
                ? _terminals[index + 1]
                : null;
    }

    /// <summary>Ends the tab's shell, if its own is still running on the node.</summary>
    private async Task EndTheTerminalAsync(TerminalTab tab)
    {
        // Reading is cancelled before the shell is ended so the read's own end does not mark the
        // tab ended.
        tab.Reading?.Cancel();
        tab.Reading = null;
        if (tab.Shell is { } shell)
        {
            // Shell is cleared before the await, so a read finishing during it finds the shell no
            // longer the tab's and leaves the tab alone.
            tab.Shell = null;
            await EndTheShellAsync(shell);
        }
    }

    private async Task EndTheShellAsync(Guid shell)
    {
        try
        {
            await Dispatcher.SendAsync(new EndPodTerminal { Terminal = shell }, CancellationToken.None);
        }
        catch (OperationCanceledException)
        {
            // The control stream is torn down on navigation.
        }
    }

    private Task CloseEveryTerminalAsync()
    {
        // The list is copied and cleared first, so any start still in flight sees its tab gone and
        // ends its own shell.
        var opened = _terminals.ToArray();
        _terminals.Clear();
        _terminal = null;

        // Every shell is ended at once rather than one after another; an empty list gives an
        // already finished task.
        var ends = new Task[opened.Length];
        for (var i = 0; i < opened.Length; i++)
        {
            ends[i] = EndTheTerminalAsync(opened[i]);
        }

        return Task.WhenAll(ends);
    }

    #endregion
}
