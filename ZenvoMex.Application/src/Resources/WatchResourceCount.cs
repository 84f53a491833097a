using System.Runtime.CompilerServices;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// Streams how many instances of a kind exist in a cluster, live.
/// </summary>
/// <remarks>
/// <para>
/// This is how the desktop shows the <em>real</em> populations of the resources that
/// have no page of their own. Listing ten thousand Pods to print a number is waste,
/// and it is not what the user asked for.
/// </para>
/// <para>
/// A count over a truncated population is flagged as truncated. Changes are not
/// applied past a truncation, so the number stays what the listing saw until the next
/// listing replaces it. Nothing is presented as more than was seen.
/// </para>
/// </remarks>
public sealed record WatchResourceCount : IStreamQuery<ResourceCount>
{
    /// <summary>
    /// Gets the kubeconfig context name.
    /// </summary>
    public required string Context { get; init; }

    /// <summary>
    /// Gets the resource kind: a known resource's plural name, or a qualified
    /// <c>group/plural</c>.
    /// </summary>
    public required string Kind { get; init; }

    /// <summary>
    /// Gets the namespace to count within.
    /// </summary>
    /// <remarks>
    /// Ignored for a cluster-scoped kind. Supplying one for such a kind is not an
    /// error: the count of it is the whole cluster's whatever is asked.
    /// </remarks>
    public string? Namespace { get; init; }
}

/// <summary>
/// Handles <see cref="WatchResourceCount" />.
/// </summary>
/// <remarks>
/// The time provider is injected rather than read from the system clock directly, so
/// a test can drive the follower deterministically with a fake time source.
/// </remarks>
internal sealed class WatchResourceCountHandler(IClusterGateway gateway, TimeProvider time, ClusterKinds kinds)
    : IStreamQueryHandler<WatchResourceCount, ResourceCount>
{
    /// <inheritdoc />
    public async IAsyncEnumerable<ResourceCount> Handle(
        WatchResourceCount query,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query, nameof(query));

        var kind = await kinds.FindAsync(query.Context, query.Kind, cancellationToken);
        if (kind is null)
        {
            // Nothing will ever change the answer, so the stream ends here; the
            // client's own catalog is what says whether it should have asked at all.
            yield return new() { Count = 0, Refusal = ResourceViews.NotServed(query.Kind).Refusal };
            yield break;
        }

        var observed = new HashSet<(string, string)>();
        var current = new ResourceCount { Count = 0 };

        // The namespace is woven only into a kind that has one, exactly as in the list
        // and the watch.
        var inNamespace = kind.IsNamespaced ? query.Namespace : null;

        // Metadata only. Nothing here reads the spec or the status: the client learns
        // a count, an outcome and whether the view was cut short -- never an identity.
        var follower = new ResourceFollower(gateway, time) { MetadataOnly = true };

        // With no label selector and no name, every resource of the kind in scope is counted.
        await foreach (var followed in follower.FollowAsync(query.Context, kind, inNamespace, labels: null, cancellationToken))
        {
            if (followed is null)
            {
                // Null events are skipped rather than treated as an end of stream.
                continue;
            }

            ResourceCount next;
            switch (followed.Kind)
            {
                case FollowedKind.Listed:
                    {
                        var listing = followed.Listing;
                        if (listing is null)
                        {
                            // A listing event without a listing leaves the count untouched and
                            // yields nothing.
                            continue;
                        }

                        // A re-list replaces the count; the reconnecting flag carries
                        // over. The count from the live edges before it is obsolete.
                        observed.Clear();
                        // The count is of distinct (namespace, name) pairs, not of items. A
                        // listing of (a, x), (a, x), (b, y) counts 2.
                        observed.UnionWith(listing.Items.Select(item => (item.Namespace, item.Name)));

                        next = new ResourceCount { Count = observed.Count, IsTruncated = listing.IsTruncated };
                        if (listing.Outcome.Error is { } error)
                        {
                            next = next with { Refusal = ResourceViews.RefusalOf(error) };
                        }
                        // Otherwise a re-list that arrives while reconnecting would report the
                        // connection as healthy before any Resumed.
                        next = next with { Reconnecting = current.Reconnecting };
                        break;
                    }

                case FollowedKind.Changed:
                    {
                        var change = followed.Change;
                        if (change is null || change.Snapshot is not { } snapshot)
                        {
                            continue;
                        }

                        // Past a truncation the count is held at what the listing saw.
                        if (current.IsTruncated)
                        {
                            // This holds until a later listing produces a new current without the
                            // truncated flag.
                            continue;
                        }

                        // Set semantics matter under resume, which may replay events:
                        // an extra replayed add is a no-op here. A deletion for a
                        // resource the listing did not contain removes nothing, the
                        // count stays the same, and no count is emitted.
                        if (followed is { Change.Kind: ResourceEventKind.Deleted })
                        {
                            // Say the listing saw 3 and a deletion arrives for a pair it never
                            // held. The set stays at 3, next equals current, and nothing is
                            // emitted.
                            observed.Remove((snapshot.Namespace, snapshot.Name));
                        }
                        else
                        {
                            observed.Add((snapshot.Namespace, snapshot.Name));
                        }
                        // Only Count changes here. Refusal and IsTruncated stay as the last
                        // listing set them, and Reconnecting stays as the last interruption or
                        // resume set it.
                        next = current with { Count = observed.Count };
                        break;
                    }

                case FollowedKind.Interrupted:
                    next = current with { Reconnecting = true };
                    break;

                case FollowedKind.Resumed:
                    next = current with { Reconnecting = false };
                    break;

                default:
                    continue;
            }

            // A listing is always reported; anything else only when it changes the count.
            if (followed.Kind != FollowedKind.Listed && next == current)
            {
                // Records compare by value, so a change in Reconnecting alone is also emitted. A
                // repeated Interrupted or Resumed, or a replayed add, matches current and is
                // dropped.
                continue;
            }

            // Current is only ever the last value yielded, which is what the equality check above
            // compares against.
            current = next;
            yield return next;
        }
    }
}
