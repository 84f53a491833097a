/*
 * Runs the hover tools of resource rows. Most tools come in two steps: an ask step that queries
 * the cluster through Dispatcher and parks a dialog state in a field (_scaling, _bounding,
 * _restarting, _revisioning, _forwarding or _stopping), and a send step that the dialog calls with
 * the user's choice. Failed queries in ask steps become error toasts and leave the field unset.
 * Send steps mark the state Sending and redraw the overlays. On refusal they keep the dialog open
 * with the message; otherwise they clear the field if it still holds that same state and post a
 * toast. Log tools reuse an open tab with the same key, or add a new one, start it and select it.
 */
using ZenvoMex.Contracts.Forwarding;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Ui.Components.Overlays;
using ZenvoMex.Ui.Components.Tables;
using ZenvoMex.Application.Resources;
using ZenvoMex.Application.Forwarding;
using Microsoft.AspNetCore.Components;
using System.Linq;

namespace ZenvoMex.Ui.Screens.Cluster;

// The resource rows' hover tools and their results: scaling, copying, restarts, rollouts, revisions,
// port forwards and logs.
public sealed partial class ClusterScreen
{
    // An unmodified manifest tab of the resource closes; a modified one stops reading and keeps its edits.
    private async Task ForgetTheManifestAsync(ResourceKindView kind, string? space, string name)
    {
        // The tab is matched by the key KeyOf builds from the kind's name, namespace and name, so
        // the same resource under another namespace is not touched.
        var manifest = Tabs.OfType<ManifestTab>().FirstOrDefault(
            tab => tab.ResourceKey == ManifestTab.KeyOf(kind.Name, space, name));

        if (manifest is null)
            return;

        if (!manifest.Modified)
        {
            await CloseTabNow(manifest);
            return;
        }

        // A modified tab stays open: reading stops so fresh cluster content cannot overwrite the
        // user's edits, and the apply refusal is swapped for a manifest refusal record.
        StopReading(manifest);
        manifest.ApplyRefusal = null;
        manifest.Refusal = new ResourceManifestRefusal { Kind = default, Message = string.Empty };
    }

    private async Task AskToScaleAsync(ResourceTab from, ResourceSummaryView row)
    {
        // Rows without a namespace, or a screen without a connection, silently do nothing; the
        // same guard opens every cluster call below.
        if (Session.Connection is not { } connection || row.Namespace is not { } @namespace)
            return;

        // Autoscaler kinds edit minimum and maximum bounds in their own dialog; every other
        // scalable kind edits a single replica count.
        if (from.Kind.Scaling == ResourceScaling.Autoscaler)
        {
            var bounds = await Dispatcher.QueryAsync(new GetAutoscalerBounds
            {
                Context = connection.Context,
                Namespace = @namespace,
                Name = row.Name
            });

            if (bounds.Refusal is { } refusal)
            {
                NotifyError(Text["Cluster_Scale_Failed", row.Name], refusal.Message);
                return;
            }

            // Missing bounds start the dialog at zero, e.g. an autoscaler reporting no minimum and
            // a maximum of 5 opens as 0 to 5.
            _bounding = new Bounding { Row = row, Least = bounds.Least ?? 0, Most = bounds.Most ?? 0 };
            return;
        }

        var replicas = await Dispatcher.QueryAsync(new GetWorkloadReplicas
        {
            Context = connection.Context,
            Kind = from.Kind.Name,
            Namespace = @namespace,
            Name = row.Name
        });

        if (replicas.Refusal is { } replicasRefusal)
        {
            NotifyError(Text["Cluster_Scale_Failed", row.Name], replicasRefusal.Message);
            return;
        }

        // A missing replica count opens the dialog at 0.
        _scaling = new Scaling { Kind = from.Kind, Row = row, Current = replicas.Replicas ?? 0 };
    }

    private void KeepTheReplicas()
        => _scaling = null;

    private async Task ScaleAsync(Scaling scaling, int replicas)
    {
        // The Sending check drops a second submit that arrives while the first is still awaited.
        if (Session.Connection is not { } connection || scaling.Row.Namespace is not { } @namespace || scaling.Sending)
            return;

        scaling.Sending = true;
        scaling.Refusal = null;
        // Redrawing before the await lets the dialog show the sending state while the request
        // runs.
        Draw(Regions.Overlays);

        var outcome = await Dispatcher.SendAsync(new ScaleWorkload
        {
            Context = connection.Context,
            Kind = scaling.Kind.Name,
            Namespace = @namespace,
            Name = scaling.Row.Name,
            Replicas = replicas
        });
        scaling.Sending = false;

        if (outcome.Refusal is { } refusal)
        {
            // A refusal stays inside the still-open dialog, not in a toast, so the user can
            // correct the count and try again.
            scaling.Refusal = refusal.Message;
            return;
        }

        // The dialog may have been dismissed or replaced during the await; only the state this
        // call started from is cleared.
        if (ReferenceEquals(_scaling, scaling))
            _scaling = null;

        // The count the cluster confirms wins; if it reports none, the requested count is shown,
        // e.g. asking for 3 and getting no count back still says 3.
        var confirmed = outcome.Replicas ?? replicas;

        // Parallelism kinds and replica kinds each get a singular and a plural text: confirmed 1
        // on a parallelism kind picks Cluster_Parallelized_One, 4 picks Cluster_Parallelized with
        // 4.
        Notify(scaling.Kind.Scaling == ResourceScaling.Parallelism && confirmed == 1
            ? Text["Cluster_Parallelized_One", scaling.Row.Name]
            : scaling.Kind.Scaling == ResourceScaling.Parallelism
                ? Text["Cluster_Parallelized", scaling.Row.Name, confirmed]
                : confirmed == 1
                    ? Text["Cluster_Scaled_One", scaling.Row.Name]
                    : Text["Cluster_Scaled", scaling.Row.Name, confirmed]);
    }

    private void KeepTheBounds()
        => _bounding = null;

    private async Task ScaleAutoscalerAsync(Bounding bounding, int least, int most)
    {
        // Same guard, sending state and refusal handling as ScaleAsync, here for an autoscaler's
        // bounds.
        if (Session.Connection is not { } connection || bounding.Row.Namespace is not { } @namespace || bounding.Sending)
            return;

        bounding.Sending = true;
        bounding.Refusal = null;
        Draw(Regions.Overlays);

        var outcome = await Dispatcher.SendAsync(new ScaleAutoscaler
        {
            Context = connection.Context,
            Namespace = @namespace,
            Name = bounding.Row.Name,
            Least = least,
            Most = most
        });
        bounding.Sending = false;

        if (outcome.Refusal is { } refusal)
        {
            bounding.Refusal = refusal.Message;
            return;
        }

        if (ReferenceEquals(_bounding, bounding))
            _bounding = null;

        // The toast shows the bounds the cluster confirms, falling back to each requested bound
        // the outcome leaves null.
        Notify(Text["Cluster_Scaled_Autoscaler", bounding.Row.Name, outcome.Least ?? least, outcome.Most ?? most]);
    }

    /// <summary>
    /// Kinds held in _kinds are asked for by their name alone; any other kind is named by its
    /// ApiVersion and ManifestKind instead.
    /// </summary>
    private GetResourceManifest ManifestOf(string context, ResourceKindView kind, string? @namespace, string name)
        => _kinds.Contains(kind)
            ? new GetResourceManifest { Context = context, Kind = kind.Name, Namespace = @namespace, Name = name }
            : new GetResourceManifest
            {
                Context = context,
                ApiVersion = kind.ApiVersion,
                Kind = kind.ManifestKind,
                Namespace = @namespace,
                Name = name
            };

    private async Task CopyAsync(ResourceTab from, ResourceCopy copy)
    {
        var row = copy.Row;

        // Names are built from the row at once, e.g. namespace "web" and name "api" give
        // "web/api"; a null namespace interpolates as nothing, giving "/api". Only YAML leaves
        // text null, to be fetched below.
        var text = copy.Part switch
        {
            CopiedPart.NamespacedName => $"{row.Namespace}/{row.Name}",
            CopiedPart.Yaml => null,
            _ => row.Name
        };

        if (text is null)
        {
            if (Session.Connection is not { } connection)
                return;

            // The manifest query passes CancellationToken.None, so unlike the forward calls it is
            // not tied to _leaving.
            var manifest = await Dispatcher.QueryAsync(ManifestOf(connection.Context, from.Kind, row.Namespace, row.Name), CancellationToken.None);

            if (manifest.Refusal is { } refusal)
            {
                NotifyError(Text["Cluster_Copy_Failed", row.Name], refusal.Message);
                return;
            }

            text = manifest.Yaml;
        }

        var notice = copy.Part switch
        {
            CopiedPart.NamespacedName => Text["Cluster_NamespacedNameCopied"],
            CopiedPart.Yaml => Text["Cluster_YamlCopied"],
            _ => Text["Cluster_NameCopied"]
        };

        // Only the YAML of a core v1 Secret goes through CopySecretAsync; names of secrets and
        // every other copy use the plain path.
        if (copy.Part == CopiedPart.Yaml && from.Kind is { ManifestKind: "Secret", ApiVersion: "v1" })
            await Copying.CopySecretAsync(text, notice, CancellationToken.None);
        else
            await Copying.CopyAsync(text, notice, CancellationToken.None);
    }

    /// <summary>
    /// Restarting only opens the confirmation; nothing reaches the cluster until RestartAsync runs.
    /// </summary>
    private Task AskToRestart(ResourceTab from, ResourceSummaryView row)
    {
        _restarting = new Restarting { Kind = from.Kind, Row = row };
        return Task.CompletedTask;
    }

    private void KeepRunning()
        => _restarting = null;

    private async Task RestartAsync(Restarting restarting)
    {
        // The dialog closes before the guard, so a lost connection or missing namespace still
        // dismisses it without sending.
        _restarting = null;

        if (Session.Connection is not { } connection || restarting.Row.Namespace is not { } @namespace)
            return;

        var outcome = await Dispatcher.SendAsync(new RestartWorkload
        {
            Context = connection.Context,
            Kind = restarting.Kind.Name,
            Namespace = @namespace,
            Name = restarting.Row.Name
        });

        // Restart, pause and resume report a refusal as an error toast, since no dialog remains
        // open to hold it.
        if (outcome.Refusal is { } refusal)
        {
            NotifyError(Text["Cluster_Restart_Failed", restarting.Row.Name], refusal.Message);
            return;
        }

        Notify(Text["Cluster_Restarted", restarting.Row.Name]);
    }

    private async Task PauseRolloutAsync(ResourceSummaryView row)
    {
        if (Session.Connection is not { } connection || row.Namespace is not { } @namespace)
            return;

        // Pause and resume send only namespace and name, with no kind, unlike the restart above.
        var outcome = await Dispatcher.SendAsync(new PauseRollout
        {
            Context = connection.Context,
            Namespace = @namespace,
            Name = row.Name
        });

        if (outcome.Refusal is { } refusal)
        {
            NotifyError(Text["Cluster_PauseRollout_Failed", row.Name], refusal.Message);
            return;
        }

        Notify(Text["Cluster_RolloutPaused", row.Name]);
    }

    private async Task ResumeRolloutAsync(ResourceSummaryView row)
    {
        if (Session.Connection is not { } connection || row.Namespace is not { } @namespace)
            return;

        var outcome = await Dispatcher.SendAsync(new ResumeRollout
        {
            Context = connection.Context,
            Namespace = @namespace,
            Name = row.Name
        });

        if (outcome.Refusal is { } refusal)
        {
            NotifyError(Text["Cluster_ResumeRollout_Failed", row.Name], refusal.Message);
            return;
        }

        Notify(Text["Cluster_RolloutResumed", row.Name]);
    }

    private async Task ShowTheRevisionsAsync(ResourceTab from, ResourceSummaryView row)
    {
        if (Session.Connection is not { } connection || row.Namespace is not { } @namespace)
            return;

        // The dialog opens before the revisions arrive and is redrawn at once, so it shows while
        // the list is still loading.
        var revisioning = new Revisioning { Kind = from.Kind, Row = row };
        _revisioning = revisioning;
        Draw(Regions.Overlays);

        var outcome = await Dispatcher.QueryAsync(new ListWorkloadRevisions
        {
            Context = connection.Context,
            Kind = from.Kind.Name,
            Namespace = @namespace,
            Name = row.Name
        });

        // The results land on the local state, not on _revisioning, so a dialog closed meanwhile
        // stays closed. Revisions and refusal are both taken as given, and a success leaves
        // Refusal null.
        revisioning.Revisions = outcome.Revisions;
        revisioning.Refusal = outcome.Refusal?.Message;
    }

    private void KeepTheRevision()
        => _revisioning = null;

    private async Task RollBackAsync(Revisioning revisioning, long revision)
    {
        // Same guard and sending state as ScaleAsync; the chosen revision number is passed through
        // as a long.
        if (Session.Connection is not { } connection || revisioning.Row.Namespace is not { } @namespace || revisioning.Sending)
            return;

        revisioning.Sending = true;
        revisioning.Refusal = null;
        Draw(Regions.Overlays);

        var outcome = await Dispatcher.SendAsync(new RollBackWorkload
        {
            Context = connection.Context,
            Kind = revisioning.Kind.Name,
            Namespace = @namespace,
            Name = revisioning.Row.Name,
            Revision = revision
        });
        revisioning.Sending = false;

        if (outcome.Refusal is { } refusal)
        {
            revisioning.Refusal = refusal.Message;
            return;
        }

        if (ReferenceEquals(_revisioning, revisioning))
            _revisioning = null;

        // The toast names the kind by its ManifestKind, not by the tab's kind name.
        Notify(Text["Cluster_RolledBack", revisioning.Kind.ManifestKind, revisioning.Row.Name, revision]);
    }

    private EventCallback<ResourceSummaryView> ForwardOf(ResourceTab tab)
        // A pod row is the pod itself to forward to; a service row names the service.
        => tab.Kind.Name switch
        {
            ThePods => EventCallback.Factory.Create<ResourceSummaryView>(this, row => AskToForwardAsync(ForwardTargetKind.Pod, row)),
            TheServices => EventCallback.Factory.Create<ResourceSummaryView>(this, row => AskToForwardAsync(ForwardTargetKind.Service, row)),
            _ => default
        };

    /// <summary>
    /// Ports are listed before the dialog opens, so a target whose ports cannot be read never shows
    /// it.
    /// </summary>
    private async Task AskToForwardAsync(ForwardTargetKind kind, ResourceSummaryView row)
    {
        if (Session.Connection is not { } connection || row.Namespace is not { } @namespace)
            return;

        var listed = await Dispatcher.QueryAsync(new ListForwardablePorts
        {
            Context = connection.Context,
            Kind = kind,
            Namespace = @namespace,
            Name = row.Name
        });

        if (listed.Refusal is { } refusal)
        {
            NotifyError(Text["Cluster_Forward_Failed", TargetOf(kind, row.Name)], refusal.Message);
            return;
        }

        // OptionsOf turns the listed ports into the dialog's choices, worded through ForwardText.
        _forwarding = new Forwarding
        {
            Kind = kind,
            Row = row,
            Options = PortForwardDialog.OptionsOf(listed.Ports, ForwardText)
        };
    }

    private void KeepFromForwarding()
        => _forwarding = null;

    private async Task ForwardAsync(Forwarding forwarding, PortForwardChoice choice)
    {
        if (Session.Connection is not { } connection || forwarding.Row.Namespace is not { } @namespace
            || forwarding.Sending)
            return;

        forwarding.Sending = true;
        forwarding.Refusal = null;
        Draw(Regions.Overlays);

        // The start request carries _leaving's token, unlike the scaling and rollback sends.
        var started = await Dispatcher.SendAsync(new StartPortForward
        {
            Context = connection.Context,
            Kind = forwarding.Kind,
            Namespace = @namespace,
            Name = forwarding.Row.Name,
            RemotePort = choice.RemotePort,
            LocalPort = choice.LocalPort
        }, _leaving.Token);
        forwarding.Sending = false;

        // Success is judged by a returned forward, not by a missing refusal, and the refusal is
        // stored as the dialog's refusal whatever it holds.
        if (started.Forward is not { } forward)
        {
            forwarding.Refusal = started.Refusal;
            return;
        }

        if (ReferenceEquals(_forwarding, forwarding))
            _forwarding = null;

        // The toast uses the kind, name and ports of the forward the cluster started, not the
        // user's choice.
        Notify(Text["Cluster_Forwarded", TargetOf(forward.Kind, forward.Name), forward.RemotePort, forward.LocalPort]);
    }

    // The link is the forward's own local address.
    private Task OpenInTheBrowserAsync(ActivePortForward forward)
        => Dispatcher.SendAsync(
            new Jalronor.Sdk.Desktop.Links.OpenExternalLink(new Uri("http://localhost:" + forward.LocalPort.ToString(System.Globalization.CultureInfo.InvariantCulture))),
            _leaving.Token);

    /// <summary>
    /// Each watch update replaces the whole list of forwards rather than merging into it.
    /// </summary>
    private void TakeTheForwards(WatchedPortForwards told)
    {
        Forwards = told.Forwards;

        // Each lost forward raises its own error; a Gone refusal gets the fixed
        // Cluster_Forward_Lost_Gone text, any other kind shows the refusal's message.
        foreach (var lost in told.Lost)
            NotifyError(
                Text["Cluster_Forward_Lost", TargetOf(lost.Forward.Kind, lost.Forward.Name), lost.Forward.LocalPort],
                lost.Refusal.Kind == PortForwardRefusalKind.Gone ? (string)Text["Cluster_Forward_Lost_Gone"] : lost.Refusal.Message);

        // Only the status region is redrawn, since forward counts show there.
        Draw(Regions.Status);
    }

    // Nothing held warrants a question: `then` runs at once. Otherwise the question runs it at the
    // user's word, and going back keeps everything running.
    private Task AskBeforeStoppingTheForwardsAsync(Func<Task> then)
    {
        var count = Forwards.Count;
        var terminals = LiveTerminals;

        // The && binds before the ||: no forwards and no terminals, or no connection at all, run
        // then at once. Two forwards with a connection instead store a Stopping that waits for the
        // user.
        if (count == 0 && terminals == 0 || Session.Connection is not { } connection)
            return then();

        _stopping = new Stopping { Context = connection.Context, Count = count, Terminals = terminals, Then = then };
        return Task.CompletedTask;
    }

    // The forwards' sentence and the terminals' one, joined when both run.
    private string StopTextOf(Stopping stopping)
    {
        // Counts of two or more are formatted with N0 in the current culture, so 1234 reads
        // "1,234" under en-US.
        string? forwards = stopping.Count switch
        {
            0 => null,
            1 => Text["Cluster_StopForwards_Text_One"].Value,
            _ => Text["Cluster_StopForwards_Text", stopping.Count.ToString("N0", System.Globalization.CultureInfo.CurrentCulture)].Value
        };

        string? terminals = stopping.Terminals switch
        {
            0 => null,
            1 => Text["Cluster_StopTerminals_Text_One"].Value,
            _ => Text["Cluster_StopTerminals_Text", stopping.Terminals.ToString("N0", System.Globalization.CultureInfo.CurrentCulture)].Value
        };

        // OfType drops the null sentences, so a lone forward yields only its own sentence with no
        // stray separator.
        return string.Join(' ', new[] { forwards, terminals }.OfType<string>());
    }

    private void KeepForwarding()
        => _stopping = null;

    private Task StopTheForwardsAsync(Stopping stopping)
    {
        // The question closes before then runs, so work started by then never sees it still open.
        _stopping = null;

        return stopping.Then();
    }

    // What a forward is of, in words: its target's kind joins its name where the toast speaks to the user.
    private string TargetOf(ForwardTargetKind kind, string name)
        => Text["Cluster_ForwardTarget", kind == ForwardTargetKind.Service ? Text["Cluster_ForwardTarget_Service"] : Text["Cluster_ForwardTarget_Pod"], name];

    private void OpenLogs(ResourceSummaryView row)
    {
        // A row without a namespace opens no log.
        if (row.Namespace is { } @namespace)
            OpenLogsOf(@namespace, row.Name, null);
    }

    // Opens the log tab of a pod, or brings back the one already open, optionally choosing a container
    // and its previous run.
    private void OpenLogsOf(string space, string pod, string? container, bool previous = false)
    {
        // The logs area is shown first, whether the tab is reused or new.
        Show("logs");

        // Pod tabs are keyed by namespace and pod alone, so asking again for another container
        // reuses the open tab.
        if (_logs.FirstOrDefault(log => log.Key == LogTab.KeyOf(space, pod)) is { } opened)
        {
            _log = opened;

            // A container is switched to only if the open tab knows it; an unknown name leaves the
            // current choice.
            if (container is not null && opened.Containers.Any(each => each.Name == container))
                ChooseContainer(opened, container);

            // The previous run is read only when the tab has one and is not already reading it.
            if (previous && opened.Previous is not null && !opened.ReadingPrevious)
                ReadPrevious(opened, true);

            return;
        }

        // A new tab starts with the remembered timestamp and soft-wrap choices.
        var remembered = LogChoices;

        var fresh = new LogTab
        {
            Namespace = space,
            Name = pod,
            Container = container,
            ReadingPrevious = previous,
            Timestamps = remembered.Timestamps,
            SoftWrap = remembered.SoftWrap,
            Lines = NewLogLines()
        };

        _logs.Add(fresh);
        _log = fresh;

        // The start is not awaited, so the method returns while the log starts.
        StartTheLogAsync(fresh);
    }

    // Pods open their own logs, the workloads that keep pods open their pods' logs; other kinds have none.
    private EventCallback<ResourceSummaryView> LogsOf(ResourceTab tab)
    {
        if (tab.Kind.Name == ThePods)
            return EventCallback.Factory.Create<ResourceSummaryView>(this, OpenLogs);

        // Kinds outside ThePods and TheWorkloadsOfPods get a default callback with no delegate.
        if (!TheWorkloadsOfPods.Contains(tab.Kind.Name))
            return default;

        // The lambda captures the tab, so the kind is read from tab.Kind when the row is clicked.
        return EventCallback.Factory.Create<ResourceSummaryView>(this,
            (ResourceSummaryView row) => OpenWorkloadLogs(tab.Kind, row));
    }

    private void OpenWorkloadLogs(ResourceKindView kind, ResourceSummaryView row)
    {
        if (row.Namespace is { } @namespace)
            OpenWorkloadLogs(kind, @namespace, row.Name);
    }

    // Opens the log tab of a workload's pods, or brings back the one already open.
    private void OpenWorkloadLogs(ResourceKindView kind, string space, string name)
    {
        Show("logs");

        // Workload tabs are keyed by kind name, namespace and name, so a workload never shares a
        // tab with a pod of the same name.
        var key = LogTab.KeyOf(kind.Name, space, name);

        if (_logs.FirstOrDefault(log => log.Key == key) is { } opened)
        {
            // Unlike pod tabs, a reused workload tab takes no container or previous-run choice.
            _log = opened;
            return;
        }

        var remembered = LogChoices;

        var fresh = new LogTab
        {
            Namespace = space,
            Name = name,
            Workload = kind.Name,
            WorkloadKind = kind.ManifestKind,
            Timestamps = remembered.Timestamps,
            SoftWrap = remembered.SoftWrap,
            Lines = NewLogLines()
        };

        _logs.Add(fresh);
        _log = fresh;

        // Workload tabs go through FollowTheLog rather than StartTheLogAsync.
        FollowTheLog(fresh);
    }
}
