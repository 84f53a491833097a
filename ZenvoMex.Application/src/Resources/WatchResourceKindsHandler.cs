/*
 * Streams the family list for one cluster context, backed by the shared ClusterKinds store, which
 * holds the list, a change counter, a stopped flag and a resume token. The store's retained list
 * is yielded first, after a refresh if nothing is held or the store is stopped. After that, a loop
 * either relists when no token is kept or watches custom resource definitions from the token.
 * Watch events are applied to the store, and a new list is yielded only when the change counter
 * moves. Failures from either path wait for a delay from WatchResourcesHandler.Waits, indexed by
 * the consecutive failure count.
 */
using System.Runtime.CompilerServices;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Domain;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// Streams the <see cref="ResourceKindView"/> family list: the retained snapshot first,
/// then the listing, then the watch of custom definitions — on a failure the last good
/// family list stays on screen and the watch backs off and resumes.
/// </summary>
internal sealed class WatchResourceKindsHandler(
    IClusterGateway gateway, TimeProvider time, ClusterKinds kinds)
    : IStreamQueryHandler<WatchResourceKinds, IReadOnlyList<ResourceKindView>>
{
    /// <inheritdoc/>
    public async IAsyncEnumerable<IReadOnlyList<ResourceKindView>> Handle(
        WatchResourceKinds query, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query, nameof(query));
        var context = query.Context;

        // The retained family list first, so returning to the cluster paints the sidebar at once.
        var (held, stopped, _) = kinds.KeptOf(context);
        // A missing or stopped entry is refreshed before the first yield, so the first list comes
        // from a fresh listing rather than an absent entry.
        if (!held || stopped)
        {
            await kinds.RefreshAsync(context, cancellationToken);
        }
        // The counter is captured before the first yield. Later lists are yielded only when it
        // differs, which suppresses duplicates.
        var changes = kinds.ChangesOf(context);
        yield return ResourceKindViews.Of(kinds.Of(context));

        string? token;
        (_, stopped, token) = kinds.KeptOf(context);
        // A store that is still stopped after the refresh ends the stream after that single list.
        if (stopped)
        {
            yield break;
        }

        var failures = 0;
        while (true)
        {
            var unreachable = (string?)null;
            if (token is null)
            {
                var refreshed = (await kinds.RefreshAsync(context, cancellationToken)).Outcome;
                if (refreshed.Error is Error error)
                {
                    unreachable = error.Message;
                }
                else
                {
                    failures = 0;
                    // Falling back to an empty string keeps the token non-null, so the next pass
                    // watches instead of relisting.
                    token = kinds.KeptOf(context).Token ?? string.Empty;
                }
            }
            else
            {
                await foreach (var observed in gateway.WatchAsync(
                    context, ResourceKinds.CustomResourceDefinitions, null, null, null, token, cancellationToken))
                {
                    var applied = false;
                    switch (observed.Kind)
                    {
                        case ResourceEventKind.Opened:
                            failures = 0;
                            break;
                        case ResourceEventKind.Added or ResourceEventKind.Modified
                            or ResourceEventKind.Deleted or ResourceEventKind.Bookmark:
                            applied = kinds.Apply(context, observed);
                            token = kinds.KeptOf(context).Token ?? token;
                            break;
                        case ResourceEventKind.Expired:
                            // A null token sends the next pass of the loop back to a full refresh.
                            token = null;
                            break;
                        case ResourceEventKind.Failed:
                            unreachable = observed.Message ?? string.Empty;
                            break;
                    }
                    // Events the store did not apply, or applied without moving the counter, yield
                    // nothing.
                    if (!applied || kinds.ChangesOf(context) == changes)
                    {
                        continue;
                    }
                    changes = kinds.ChangesOf(context);
                    yield return ResourceKindViews.Of(kinds.Of(context));
                }
                // A watch that ended through cancellation stops the stream here instead of going
                // on to a refresh or a delay.
                cancellationToken.ThrowIfCancellationRequested();
            }

            if (kinds.ChangesOf(context) != changes)
            {
                changes = kinds.ChangesOf(context);
                yield return ResourceKindViews.Of(kinds.Of(context));
            }
            if (unreachable is not null)
            {
                // With failures at 0 the first wait is used. Once failures reaches the last index,
                // that last wait repeats. An Opened event or a successful refresh resets the
                // count.
                await Task.Delay(WatchResourcesHandler.Waits[Math.Min(failures, WatchResourcesHandler.Waits.Count - 1)],
                    time, cancellationToken);
                failures++;
            }
        }
    }
}
