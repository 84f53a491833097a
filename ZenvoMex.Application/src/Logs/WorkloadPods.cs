using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Logs;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;
using ResourceSnapshot = ZenvoMex.Contracts.Resources.ResourceSnapshot;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Queries;
using System.Threading;
using System.Threading.Channels;

namespace ZenvoMex.Application.Logs;

/// <summary>Follows every pod of a workload at once - <see cref="FollowWorkloadLog"/>'s engine.</summary>
/// <remarks>
/// <para>The pods come from a watch of the workload's pods (<see cref="WatchResources"/>, selected by
/// the workload's labels): every pod it yields joins, every one it drops leaves.</para>
/// <para>The followed pods are the first twenty in the order they joined, so the set does not
/// reshuffle as pods come and go; a pod past twenty moves up when an earlier one leaves.</para>
/// <para>One reader per followed pod, read again after a pause while its log cannot be read yet.</para>
/// </remarks>
internal sealed class WorkloadPods
{
    /// <summary>
    /// The cap on followed pods. Pods past it stay in order in _pods and wait for a place.
    /// </summary>
    private const int ChosenMax = FollowWorkloadLogHandler.MostPods;

    private readonly IDispatcher dispatcher;
    private readonly FollowWorkloadLog query;
    private readonly string labels;
    private readonly ChannelWriter<WorkloadLogEvent> events;
    private readonly TimeProvider time;

    /// <summary>
    /// Join order decides which pods are chosen. _known holds the same names for lookups.
    /// </summary>
    private readonly List<string> _pods = new();
    private readonly HashSet<string> _known = new(StringComparer.Ordinal);
    private readonly Dictionary<string, Follower> _followed = new(StringComparer.Ordinal);
    private readonly Dictionary<string, IReadOnlyList<string>> _containers = new(StringComparer.Ordinal);
    /// <summary>
    /// Pods whose reads are over, kept until they leave, so they are not followed again.
    /// </summary>
    private readonly HashSet<string> _ended = new(StringComparer.Ordinal);
    private string? _container;
    private WorkloadLogContainers? _toldContainers;
    /// <summary>
    /// Starts at -1 so the first count never equals it.
    /// </summary>
    private int _toldTotal = -1;
    private bool _capped;

    /// <summary>Whether the first snapshot has been taken in - pods joining after it are announced.</summary>
    private bool _listed;

    public WorkloadPods(
        IDispatcher dispatcher,
        FollowWorkloadLog query,
        string labels,
        ChannelWriter<WorkloadLogEvent> events,
        TimeProvider time)
    {
        this.dispatcher = dispatcher;
        this.query = query;
        this.labels = labels;
        this.events = events;
        this.time = time;
        _container = this.query.Container;
    }

    /// <summary>Follows until the watch ends, the listing is refused or the reader cancels; then stops every follower and completes the channel, with the fault if one ended it.</summary>
    public async Task FollowAsync(CancellationToken cancellationToken)
    {
        Exception? failure = null;

        try
        {
            WatchResources pods = new()
            {
                Context = query.Context,
                Kind = ResourceKinds.Pods.Name,
                Namespace = query.Namespace,
                Labels = labels,
            };

            await foreach (
                ResourceWatchEvent watched in dispatcher
                .Stream(pods, cancellationToken)
                .WithCancellation(cancellationToken))
            {
                switch (watched)
                {
                    case ResourceSnapshot { List: { Refusal: { } refused } }:

                        await events.WriteAsync(
                            new WorkloadLogRefused
                            {
                                Refusal = RefusalOf(refused),
                            },
                            cancellationToken);

                        // Returning here still runs the finally, so the channel completes without
                        // a fault after the refusal.
                        return;

                    case ResourceSnapshot snapshot:
                        var names = snapshot.List.Items
                            .Select(item => item.Name)
                            .ToList();

                        var listed = names.ToHashSet(StringComparer.Ordinal);

                        // Every follower waiting out a pause reads again at once.
                        foreach (Follower followed in _followed.Values)
                        {
                            followed.Nudge();
                        }

                        // Left: pods the snapshot no longer names.
                        foreach (string pod in
                            _pods
                            .Where(pod =>
                                !listed.Contains(pod))
                            .ToList())
                        {
                            // Leaves go before joins, so pods that are gone free their places
                            // before new pods are appended after the survivors.
                            await LeaveAsync(pod, cancellationToken);
                        }

                        // Joined: pods new since the previous snapshot.
                        foreach (string pod in
                            names
                            .Where(pod =>
                                !_known.Contains(pod))
                            .ToList())
                        {
                            await JoinAsync(pod, cancellationToken);
                        }

                        // Set only after the first snapshot's joins, so the initial pods are not
                        // announced one by one.
                        _listed = true;

                        break;

                    case ResourceChange { Kind: ResourceChangeKind.Deleted, } change:

                        await LeaveAsync(
                            change.Item.Name,
                            cancellationToken);

                        break;

                    case ResourceChange change:

                        var changedPod = change.Item;

                        if (!_known.Contains(changedPod.Name))
                        {
                            await JoinAsync(
                                changedPod.Name,
                                cancellationToken);
                        }
                        else
                        {
                            // A change to a known pod wakes its follower from a pause, for
                            // instance when its container has just started.
                            _followed
                                .GetValueOrDefault(changedPod.Name)
                                ?.Nudge();
                        }

                        break;

                    default:
                        // Continue skips the reconcile for events that change nothing.
                        continue;
                }

                await ReconcileAsync(cancellationToken);
            }

            return;
        }
        catch (OperationCanceledException)
            when (cancellationToken.IsCancellationRequested)
        {
            // The reader stopped us - the channel completes without a fault.
            return;
        }
        catch (Exception fail)
        {
            failure = fail;

            return;
        }
        finally
        {
            // Stops every follower, then completes the channel.
            foreach (Follower follow in _followed.Values)
            {
                try
                {
                    await follow.StopAsync();
                }
                catch (Exception fail)
                {
                    failure ??= fail;
                }
            }

            // With a null failure the channel completes normally.
            events.TryComplete(failure);
        }
    }

    /// <summary>Joins a pod at the end of the set - it follows once its containers are known (<see cref="ReconcileAsync"/>).</summary>
    private async Task JoinAsync(string pod, CancellationToken cancellationToken)
    {
        _pods.Add(pod);

        _known.Add(pod);

        if (_listed)
        {
            await events.WriteAsync(
                new WorkloadPodJoined
                {
                    Pod = pod,
                },
                cancellationToken);
        }
    }

    /// <summary>Drops a pod from the workload - stops its follower, if it has one, and takes it out of the set.</summary>
    private async Task LeaveAsync(
        string pod,
        CancellationToken cancellationToken)
    {
        // Remove returns false for a pod already gone, so a delete after a snapshot that already
        // dropped it does nothing.
        if (!_known.Remove(pod))
        {
            return; // Already left.
        }

        _pods.Remove(pod);

        // Stopping here, rather than at the next reconcile, ends the pod's reads as soon as it
        // leaves.
        if (_followed.Remove(pod, out Follower? follower))
        {
            await follower.StopAsync();
        }

        _containers.Remove(pod);

        _ended.Remove(pod);

        await events.WriteAsync(
            new WorkloadPodLeft
            {
                Pod = pod,
            },
            cancellationToken);
    }

    /// <summary>Settles who follows, against who should: chooses the first <see cref="ChosenMax"/> pods, stops followers of pods no longer chosen, fetches the containers of chosen pods not known yet, announces the containers and counts, and starts or retires followers.</summary>
    private async Task ReconcileAsync(CancellationToken cancellationToken)
    {
        // Chosen members only, in the listing's order - the twenty-first
        // pod waits in the order, and a later snapshot's removal of an
        // earlier one promotes it.
        List<string> chosen =
            _pods
            .Take(ChosenMax)
            .ToList();

        HashSet<string> within = chosen.ToHashSet(StringComparer.Ordinal);

        // Followers whose pods dropped out of the chosen set stop.
        foreach (string pod in
            _followed.Keys
            .Where(pod =>
                !within.Contains(pod))
            .ToList())
        {
            // The key came from _followed itself, so the removal always yields a follower.
            _followed.Remove(pod, out Follower? stopped);

            await stopped!.StopAsync();
        }

        // Containers of chosen pods not known yet; a refused query tries
        // again on the next reconcile.
        foreach (string pod in chosen
            .Where(pod => !_containers.ContainsKey(pod)))
        {
            PodContainerList containers = await dispatcher.QueryAsync(
                new ListPodContainers
                {
                    Context = query.Context,
                    Namespace = query.Namespace,
                    Pod = pod,
                },
                cancellationToken);

            // A refused pod keeps no entry, so the next reconcile asks again and it is not
            // followed meanwhile.
            if (containers.Refusal is not null)
            {
                continue;
            }

            // Init containers are left out, so they are never offered or chosen.
            _containers[pod] =
            [
                .. containers
                .Containers
                .Where(container =>
                    !container.IsInit)
                .Select(container =>
                    container.Name)
            ];
        }

        await TellTheContainersAsync(chosen, cancellationToken);

        await TellTheCountAsync(cancellationToken);

        foreach (string pod in chosen)
        {
            if (_followed.TryGetValue(pod, out Follower? follow))
            {
                // A finished follower is moved to _ended, so a pod whose reads are over is never
                // started again while it stays in the workload.
                if (!follow.Run.IsCompleted)
                {
                    continue; // Still reading.
                }

                _followed.Remove(pod);

                await follow.StopAsync();

                _ended.Add(pod);

                continue;
            }

            if (_ended.Contains(pod))
            {
                continue; // Done - its reads are over.
            }

            if (_container is not { } container)
            {
                continue; // No container known anywhere in the workload yet.
            }

            if (!_containers.TryGetValue(pod, out IReadOnlyList<string>? has) ||
                !has.Contains(container))
            {
                continue; // Containers not known yet, or no such container.
            }

            _followed[pod] =
                Follower.Start(
                    token => ReadAsync(pod, container, token),
                    time,
                    cancellationToken);
        }
    }

    /// <summary>Announces the containers every chosen pod with known containers shares, and the one being followed, whenever that changes.</summary>
    private async Task TellTheContainersAsync(
        List<string> chosen,
        CancellationToken cancellationToken)
    {
        List<IReadOnlyList<string>> known =
        [
            .. chosen
            .Where(_containers.ContainsKey)
            .Select(pod =>
                _containers[pod])
        ];

        if (known.Count == 0)
        {
            return;
        }

        if (_container is null)
        {
            // The followed container is fixed once, from the first chosen pod whose containers are
            // known. Later pods do not change it.
            _container = known[0].FirstOrDefault();
        }

        var container = _container;

        if (container is null)
        {
            return;
        }

        // Names are the containers every known pod shares, in the first pod's order. For example,
        // [app, sidecar] and [app] give [app].
        WorkloadLogContainers now = new()
        {
            Names =
            [
                .. known[0].Where(name =>
                        known.All(names =>
                            names.Contains(name)))
            ],
            Container = container,
        };

        // An announcement equal to the last one told is skipped, so reconciling after every watch
        // event does not repeat it.
        if (now == _toldContainers)
        {
            return;
        }

        _toldContainers = now;

        await events.WriteAsync(
            now,
            cancellationToken);
    }

    /// <summary>Announces the shown/total counts when they change - silent while the workload fits, telling the first time it overflows.</summary>
    private async Task TellTheCountAsync(
        CancellationToken cancellationToken)
    {
        var total = _pods.Count; // Chosen is just its first twenty.

        // Example: 18 pods stay silent. At 25 it tells 20 of 25. Dropping back to 18 tells 18 of
        // 18 once, which clears _capped, and later counts up to 20 are silent again.
        if (total == _toldTotal || (total <= ChosenMax && !_capped))
        {
            return;
        }

        _toldTotal = total;

        _capped = total > ChosenMax;

        await events.WriteAsync(
            new WorkloadPodsCapped
            {
                Shown = Math.Min(total, ChosenMax),
                Total = total,
            },
            cancellationToken);
    }

    /// <summary>Reads one pod's container log into the channel; returns whether the pod is done, false when it should be read again.</summary>
    private async Task<bool> ReadAsync(
        string pod,
        string container,
        CancellationToken cancellationToken)
    {
        FollowPodLog read = new()
        {
            Context = query.Context,
            Namespace = query.Namespace,
            Pod = pod,
            Container = container,
            Timestamps = query.Timestamps,
        };

        try
        {
            var wrote = false;

            await foreach (
                PodLogEvent logEvent in dispatcher
                .Stream(read, cancellationToken)
                .WithCancellation(cancellationToken))
            {
                switch (logEvent)
                {
                    case LogLine line:
                        wrote = true;

                        // Every pod's readings funnel into the one channel.
                        await events.WriteAsync(
                            new WorkloadLogLine
                            {
                                Pod = pod,
                                Text = line.Text,
                                At = line.At,
                            },
                            cancellationToken);

                        break;

                    // A container that has not started yet is always read again after a pause,
                    // whether or not lines were read.
                    case PodLogRefused { Refusal.Kind: PodLogRefusalKind.ContainerNotYetStarted }:

                        // A start's moments - the caller reads again.
                        return false;

                    // These refusals end the pod only after some lines were read. Before that they
                    // count as transient.
                    case PodLogRefused { Refusal.Kind: PodLogRefusalKind.PreviousUnavailable or PodLogRefusalKind.Other } when !wrote:

                        // Nothing read yet - the caller reads again.
                        return false;

                    // Any other refusal ends the pod for good and is passed on with its reason.
                    case PodLogRefused refused:

                        await events.WriteAsync(
                            new WorkloadPodLogEnded
                            {
                                Pod = pod,
                                Refusal = refused.Refusal,
                            },
                            cancellationToken);

                        return true;

                    default:
                        // Any other event ends this read.
                        return await EndedAsync(
                            pod,
                            container,
                            wrote,
                            cancellationToken);
                }
            }

            // The stream ended - whether the pod is done decides if it is read again.
            return await EndedAsync(
                pod,
                container,
                wrote,
                cancellationToken);
        }
        catch (OperationCanceledException)
            when (cancellationToken.IsCancellationRequested)
        {
            // True stops the follower's loop instead of pausing on a cancelled token.
            return true; // The query ended - nothing streams after that.
        }
    }

    /// <summary>Announces a pod's log ended and returns true - unless nothing was read and the pod still has its container running, then returns false so it is read again.</summary>
    private async Task<bool> EndedAsync(
        string pod,
        string container,
        bool read,
        CancellationToken cancellationToken)
    {
        if (!read)
        {
            PodContainerList latest = await dispatcher.QueryAsync(
                new ListPodContainers
                {
                    Context = query.Context,
                    Namespace = query.Namespace,
                    Pod = pod,
                },
                cancellationToken);

            PodContainerState? state =
                latest.Containers.FirstOrDefault(each =>
                    each.Name == container)?.State;

            // The pod is read again only when the listing succeeded and names the container in a
            // state other than Terminated. A refused listing, a missing container or an exited one
            // ends the pod.
            if (latest.Refusal is null &&
                state is not null and not PodContainerState.Terminated)
            {
                // The pod is still there and its container has not exited - read again.
                return false;
            }
        }

        await events.WriteAsync(
            new WorkloadPodLogEnded
            {
                Pod = pod,
            },
            cancellationToken);

        return true;
    }

    /// <summary>Runs one pod's reads, again after a pause while they ask to.</summary>
    private sealed class Follower
    {
        /// <summary>The reading loop, set in <see cref="Start"/>.</summary>
        public Task Run { get; private set; } = Task.CompletedTask;

        private readonly CancellationTokenSource _stop;

        /// <summary>
        /// Continuations run asynchronously, so TrySetResult in Nudge does not run the follower's
        /// loop inline on the watch's thread.
        /// </summary>
        private TaskCompletionSource _nudge = new(TaskCreationOptions.RunContinuationsAsynchronously);

        private Follower(CancellationTokenSource stop) =>
            _stop = stop;

        /// <summary>Starts following, stopped with the given token.</summary>
        public static Follower Start(
            Func<
                CancellationToken,
                Task<bool>> read,
            TimeProvider time,
            CancellationToken cancellationToken)
        {
            // Linked, so both the follower's own StopAsync and the whole query's cancellation stop
            // it.
            Follower follower = new(
                CancellationTokenSource
                .CreateLinkedTokenSource(cancellationToken));

            follower.Run =
                follower
                .FollowAsync(
                    read,
                    time,
                    follower._stop.Token);

            return follower;
        }

        /// <summary>Cuts a pause between reads short.</summary>
        public void Nudge() =>
            Interlocked
            .Exchange(
                ref _nudge,
                new TaskCompletionSource(
                    TaskCreationOptions.RunContinuationsAsynchronously))
                .TrySetResult();

        /// <summary>Stops following, draining the reader.</summary>
        public async Task StopAsync()
        {
            await _stop.CancelAsync();

            try
            {
                await Run;
            }
            catch (OperationCanceledException)
            {
                // Our own cancel - normal.
            }
            finally
            {
                _stop.Dispose();
            }
        }

        /// <summary>Reads until a read says the pod is done, reading again after a pause that doubles up to <see cref="FollowWorkloadLogHandler.ReadAgainAtMostAfter"/>, or at once when nudged.</summary>
        private async Task FollowAsync(
            Func<
                CancellationToken,
                Task<bool>> read,
            TimeProvider time,
            CancellationToken cancellationToken)
        {
            var wait = FollowWorkloadLogHandler.ReadAgainAfter;

            while (true)
            {
                // Taken before the read, so a nudge that lands while the read is running still
                // cuts the pause after it. Nudge swaps in a fresh source first and only then
                // completes the old one.
                Task nudged = Volatile.Read(ref _nudge).Task;

                if (await read(cancellationToken))
                {
                    return;
                }

                using CancellationTokenSource waiting =
                    CancellationTokenSource
                    .CreateLinkedTokenSource(cancellationToken);

                await Task.WhenAny(
                    Task.Delay(
                        wait,
                        time,
                        waiting.Token),

                    nudged);

                // Whichever finished first, this cancels the delay so its timer does not outlive
                // the pause when a nudge won.
                await waiting.CancelAsync();

                // Task.WhenAny does not throw when the delay is cancelled, so this throw is what
                // ends the loop on a stop.
                cancellationToken.ThrowIfCancellationRequested();

                // The pause doubles each round and is capped. For example, 1s, 2s and 4s give way
                // to the cap once doubling would pass it. A nudge does not reset it.
                wait = wait * 2 > FollowWorkloadLogHandler.ReadAgainAtMostAfter ? FollowWorkloadLogHandler.ReadAgainAtMostAfter : wait * 2;
            }
        }
    }

    /// <summary>A listing's refusal as a log refusal.</summary>
    private static PodLogRefusal RefusalOf(
        ResourceListRefusal refusal) =>
        new()
        {
            Kind =
                refusal.Kind is ResourceListRefusalKind.Unavailable
                ? PodLogRefusalKind.Unavailable
                : PodLogRefusalKind.Other,

            Message = refusal.Message,
        };
}
