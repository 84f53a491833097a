/*
 * Turns a followed stream of pod listings and change events for one context into a stream of
 * failure views. Each pod's state is recorded in a dictionary keyed by namespace and name. When a
 * later listing or event shows a different state, the recorded and new states go to
 * PodFailure.Between, and any failure it returns is yielded. The first listing only seeds that
 * dictionary. Events arriving before it are ignored, and later listings prune pods they no longer
 * contain.
 */
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// Aggregates pod listings and events into the fresh failures for a context: a kept snapshot
/// survives each listing, and evidence absent from the latest listing is dropped.
/// </summary>
internal sealed class WatchPodFailuresHandler : IStreamQueryHandler<
    WatchPodFailures,
    PodFailureView>
{
    private readonly IClusterGateway gateway;
    private readonly TimeProvider time;

    public WatchPodFailuresHandler(IClusterGateway gateway, TimeProvider time)
    {
        this.gateway = gateway;
        this.time = time;
    }

    public async IAsyncEnumerable<PodFailureView> Handle(
        WatchPodFailures query,
        [System.Runtime.CompilerServices.EnumeratorCancellation]
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // Each entry holds the last recorded state and the listing count at the moment it was
        // stored.
        var kept = new Dictionary<(string Namespace, string Name), Kept>();
        // Counts listings received so far; zero means no baseline exists yet.
        var listings = 0;

        var updates = new ResourceFollower(gateway, time) { PodStates = true }.FollowAsync(
            query.Context,
            ResourceKinds.Pods,
            query.Namespace,
            labels: null,
            cancellationToken);

        await foreach (var update in updates)
        {
            switch (update)
            {
                case { Kind: FollowedKind.Listed, Listing: { } latest }:
                    listings++;

                    foreach (var snapshot in latest.Items)
                    {
                        if (snapshot is not PodSnapshot pod)
                        {
                            continue;
                        }

                        var key = KeyOf(pod);
                        var state = PodState.Of(pod);

                        // The prior entry is read before it is overwritten, so the comparison
                        // below uses the state from the earlier listing or event.
                        var known = kept.TryGetValue(key, out var before);
                        kept[key] = new Kept(state, listings);

                        // A pod new to the dictionary or with an unchanged state yields nothing;
                        // on the first listing every pod is new, so that listing only seeds the
                        // baseline.
                        if (!known || before.State.Equals(state))
                        {
                            continue;
                        }

                        if (PodFailure.Between(before.State, pod) is { } failure)
                        {
                            yield return ViewOf(failure);
                        }
                    }

                    // Entries not restamped by this listing belong to pods now absent. For
                    // example, if listing 1 holds A and B and listing 2 holds only A, then B keeps
                    // stamp 1 and is removed. ToList materializes the keys so removal does not
                    // alter the dictionary during enumeration.
                    if (listings > 1)
                    {
                        foreach (var key in kept
                            .Where(each => each.Value.Listing != listings)
                            .Select(each => each.Key)
                            .ToList())
                        {
                            kept.Remove(key);
                        }
                    }

                    break;

                case { Kind: FollowedKind.Changed, Change: { } change }:
                    if (change.Snapshot is not PodSnapshot changed)
                    {
                        break;
                    }

                    // Events before the first listing are dropped because there is no baseline to
                    // compare against.
                    if (listings <= 0)
                    {
                        break;
                    }

                    if (change.Kind == ResourceEventKind.Deleted)
                    {
                        kept.Remove(KeyOf(changed));
                        break;
                    }

                    var current = PodState.Of(changed);
                    // Null when the pod is not kept, so Between receives no prior state for a pod
                    // that appears between listings.
                    var previous = kept.TryGetValue(KeyOf(changed), out var prior) ? prior.State : null;
                    if (previous is not null && previous.Equals(current))
                    {
                        break;
                    }

                    // Stamped with the current count, so the entry is pruned at the next listing
                    // unless that listing also contains the pod.
                    kept[KeyOf(changed)] = new Kept(current, listings);

                    if (PodFailure.Between(previous, changed) is { } found)
                    {
                        yield return ViewOf(found);
                    }

                    break;
            }
        }
    }

    private static (string Namespace, string Name) KeyOf(PodSnapshot pod) =>
        (pod.Namespace, pod.Name);

    private static PodFailureView ViewOf(PodFailure failure) => new()
    {
        Pod = failure.Pod,
        Namespace = failure.Namespace,
        Container = failure.Container,
        Reason = failure.Reason,
    };

    /// <summary>
    /// Listing is the counter value when State was stored, compared with the counter to detect pods
    /// missing from the latest listing.
    /// </summary>
    private readonly record struct Kept(PodState State, int Listing);
}
