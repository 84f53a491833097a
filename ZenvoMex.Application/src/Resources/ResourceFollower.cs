using Jalronor.Sdk.Domain;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// Keeps a listing current, across the gaps a cluster's watch is owed: one that expires, or one that fails from a blip of
/// the network, or is never accepted when the session opens. Whatever interrupts it, the section re-lists, takes up again
/// where the listing left it, and goes on, until the caller stops it.
///
/// <para>A re-list restores the listing from nothing. That is exactly what expiry asks, because a revision the server no
/// longer holds can be resumed from no further. When a failure is instead what broke the watch, the section waits and
/// watches again from the version it holds, going on asking until the cluster accepts it or the section is put away.</para>
/// </summary>
internal sealed class ResourceFollower
{
    private readonly IClusterGateway gateway;

    private readonly TimeProvider time;

    /// <summary>
    /// Keeps hold of the follower.
    /// </summary>
    /// <param name="gateway">Reaches the Cluster.</param>
    /// <param name="time">Measures the waits a failing watch makes the section make.</param>
    public ResourceFollower(IClusterGateway gateway, TimeProvider time)
    {
        this.gateway = gateway;
        this.time = time;
    }

    /// <summary>
    /// Makes <see cref="FollowAsync"/> list the metadata rather than the whole objects, and watch them the same way, for
    /// a kind whose metadata is what a row is made of.
    /// </summary>
    public bool MetadataOnly { get; init; }

    /// <summary>
    /// Gets the name handed on when only the metadata is followed, or none for all of them. Only ever with <see cref="MetadataOnly"/>.
    /// </summary>
    public string? Name { get; init; }

    /// <summary>
    /// Makes <see cref="FollowAsync"/> follow the pods' display shape for each namespace, rather than the pods.
    /// </summary>
    public bool PodStates { get; init; }

    /// <summary>
    /// Lists, then keeps following from the version the last listing took up until the token is cancelled. A first
    /// listing that fails is the only thing said.
    /// </summary>
    /// <param name="context">Names the cluster.</param>
    /// <param name="kind">Names the resources.</param>
    /// <param name="namespace">Names a namespace, otherwise none or every one.</param>
    /// <param name="labels">Selects the resources.</param>
    /// <param name="cancellationToken">Stops following.</param>
    /// <returns>What the cluster says about its resources, for as long as is asked of it.</returns>
    public async IAsyncEnumerable<FollowedResources> FollowAsync(
        string context,
        ResourceKind kind,
        string? @namespace,
        string? labels,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // The first listing goes through the same switch of pod states, metadata or whole objects
        // as every later re-list, so a follower never mixes shapes.
        var listing = await ListAsync(context, kind, @namespace, labels, cancellationToken);

        yield return Listed(listing);

        // A first listing that fails ends the sequence after yielding it; only failures after that
        // are retried.
        if (listing.Outcome.IsFailure)
        {
            yield break;
        }

        // A listing without a version still counts as listed: the empty string keeps the loop
        // watching rather than re-listing at once, since null is what means "re-list".
        string? version = listing.Version ?? string.Empty;
        // Counts the interruptions since the last stream that opened or re-list that succeeded; it
        // picks the wait and decides whether to report a resume.
        var skipped = 0;

        while (true)
        {
            string? reason = null;

            // Null version only after an expiry, or after a re-list that itself failed, so the
            // next pass lists again.
            if (version is null)
            {
                var again = await ListAsync(context, kind, @namespace, labels, cancellationToken);

                if (again.Outcome.Error is { } failed)
                {
                    reason = failed.Message;
                }
                else
                {
                    version = again.Version ?? string.Empty;
                    yield return Listed(again);

                    // A re-list after earlier failures tells the caller the gap is closed, once,
                    // and resets the back-off.
                    if (skipped > 0)
                    {
                        skipped = 0;
                        yield return new FollowedResources { Kind = FollowedKind.Resumed };
                    }

                    // Goes straight to watching from the fresh version without waiting.
                    continue;
                }
            }
            else
            {
                // Each shape watches the way it was listed; the pod-state branch relies on the
                // namespace having been given, and metadata without a Name follows every one.
                var events = PodStates
                    ? gateway.WatchPodStatesAsync(context, @namespace!, version, cancellationToken)
                    : MetadataOnly
                        ? gateway.WatchMetadataAsync(context, kind, @namespace, Name, version, cancellationToken)
                        : gateway.WatchAsync(context, kind, @namespace, null, labels, version, cancellationToken);

                await foreach (var occurrence in events)
                {
                    switch (occurrence.Kind)
                    {
                        // Only an opened stream after failures counts as a resume; an ordinary
                        // open says nothing.
                        case ResourceEventKind.Opened when skipped > 0:
                            skipped = 0;
                            yield return new FollowedResources { Kind = FollowedKind.Resumed };
                            break;

                        case ResourceEventKind.Added or ResourceEventKind.Modified or ResourceEventKind.Deleted
                            when occurrence.Snapshot is not null:
                            version = occurrence.Version ?? version;
                            yield return new FollowedResources { Kind = FollowedKind.Changed, Change = occurrence };
                            break;

                        case ResourceEventKind.Bookmark:
                            // Bookmarks only advance the version, so a later resume starts nearer
                            // the present without yielding anything.
                            version = occurrence.Version ?? version;
                            break;

                        case ResourceEventKind.Expired:
                            // What follows relists whole.
                            version = null;
                            break;

                        case ResourceEventKind.Failed:
                            // An empty message still marks an interruption, because only a null
                            // reason means the stream simply ended.
                            reason = occurrence.Message ?? string.Empty;
                            break;
                    }
                }

                // Cancellation closes the event stream quietly, so it ends the loop here rather than being taken for a
                // stream that merely ran out.
                cancellationToken.ThrowIfCancellationRequested();
            }

            if (reason is null)
            {
                // A stream that ran out on its own, or an expiry, is watched or re-listed again at
                // once, with no wait and no Interrupted.
                continue;
            }

            yield return new FollowedResources
            {
                Kind = FollowedKind.Interrupted,
                Message = reason
            };

            // The wait grows with each interruption and stays at the last one, e.g. with three
            // waits the fourth and later failures all take the third.
            await Task.Delay(WatchResourcesHandler.Waits[Math.Min(skipped, WatchResourcesHandler.Waits.Count - 1)],
                time, cancellationToken);

            skipped++;
        }
    }

    private Task<ResourceListing> ListAsync(string context, ResourceKind kind, string? @namespace, string? labels,
        CancellationToken cancellationToken)
        => PodStates
            ? gateway.ListPodStatesAsync(context, @namespace!, cancellationToken)
            : MetadataOnly
                ? gateway.ListMetadataAsync(context, kind, @namespace, Name, cancellationToken)
                : gateway.ListAsync(context, kind, @namespace, labels, cancellationToken);

    private static FollowedResources Listed(ResourceListing listing) => new() { Kind = FollowedKind.Listed, Listing = listing };
}
