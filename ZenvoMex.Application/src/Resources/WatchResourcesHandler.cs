/*
 * Streams resource watch events for one resource kind, returning a single not-served snapshot when
 * the kind cannot be found. Without an arrangement, each item from a resource follower is
 * translated straight into a snapshot, change, interruption or resumption event. With an
 * arrangement, a background pump copies follower items into a channel, and a reader loop folds
 * them into a row layout. The loop emits laid-out rows only when the arrangement is shown and a
 * listing has arrived, and it spaces those emissions by filter and change pauses. The pump is
 * always cancelled and awaited when the stream ends.
 */
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;
using ResourceSnapshot = ZenvoMex.Contracts.Resources.ResourceSnapshot;

namespace ZenvoMex.Application.Resources;

internal sealed class WatchResourcesHandler(IClusterGateway gateway, TimeProvider time, ClusterKinds kinds)
    : IStreamQueryHandler<WatchResources, ResourceWatchEvent>
{
    public static readonly IReadOnlyList<TimeSpan> Waits =
        [
            TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(4), TimeSpan.FromSeconds(8),
            TimeSpan.FromSeconds(15)
        ];

    public async IAsyncEnumerable<ResourceWatchEvent> Handle(
        WatchResources query,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var kind = await kinds.FindAsync(query.Context, query.Kind, cancellationToken);
        if (kind is null)
        {
            yield return new ResourceSnapshot { List = ResourceViews.NotServed(query.Kind) };
            yield break;
        }

        // Cluster-scoped kinds ignore any requested namespace, so the follower gets null for them.
        var space = kind.IsNamespaced ? query.Namespace : null;

        if (query.Arrangement is { } arrangement)
        {
            await foreach (var item in ArrangedAsync(query, kind, space, arrangement, cancellationToken)
                               .ConfigureAwait(false))
            {
                yield return item;
            }

            yield break;
        }

        await foreach (var followed in new ResourceFollower(gateway, time)
                           .FollowAsync(query.Context, kind, space, query.Labels, cancellationToken))
        {
            // Cases are checked in order, so a listed or changed item that lacks its payload falls
            // through to the resumed case.
            ResourceWatchEvent item = followed switch
            {
                { Kind: FollowedKind.Listed, Listing: { } listing } => SnapshotOf(kind, listing),
                { Kind: FollowedKind.Changed, Change: { Snapshot: { } change } envelope } => new ResourceChange
                {
                    Kind = KindOf(envelope.Kind), Item = ResourceViews.Of(kind, change, time)
                },
                { Kind: FollowedKind.Interrupted } => new ResourceWatchInterrupted
                {
                    Message = followed.Message ?? string.Empty
                },
                _ => new ResourceWatchResumed()
            };

            yield return item;
        }
    }

    /// <summary>
    /// Rows are emitted only after the first listing. A listing forces a full re-lay, while a
    /// change only marks the layout dirty and starts a hold of ChangeInterval.
    /// </summary>
    private async IAsyncEnumerable<ResourceWatchEvent> ArrangedAsync(WatchResources query,
        ResourceKind kind, string? space, ResourceArrangement arrangement,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // The channel is unbounded, so the pump never waits on the reader. The single reader and
        // single writer are this loop and PumpAsync.
        var steps = Channel.CreateUnbounded<FollowedResources>(new UnboundedChannelOptions
            { SingleReader = true, SingleWriter = true });
        // This source is separate from the caller's token so the finally block can stop the pump
        // even when the consumer simply stops enumerating.
        using var stop = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        var pump = PumpAsync(query, kind, space, steps.Writer, stop.Token);

        var layout = new ResourceRowsLayout(kind.Name);
        ResourceArrangement.Arranged? status = null;
        var beginning = false;
        var order = false;
        var lay = true;
        DateTimeOffset? holdUntil = null;
        var served = false;

        // Seeded from the current state so the first pass does not read Returns as changed.
        var returns = arrangement.Read().Returns;

        try
        {
            while (true)
            {
                // The change task is taken before Read, so an update that lands between the two
                // calls can still end the wait below.
                var changed = arrangement.ChangedAsync();
                var condition = arrangement.Read();

                // Every queued item is drained before deciding whether to lay rows, so a burst of
                // changes yields at most one emission.
                while (steps.Reader.TryRead(out var followed))
                {
                    if (followed is null)
                    {
                        continue;
                    }

                    switch (followed.Kind)
                    {
                        case FollowedKind.Listed:
                            var listing = followed.Listing;
                            if (listing is null)
                            {
                                continue;
                            }

                            layout.Take(ResourceViews.ListOf(kind, listing, time));
                            beginning = true;
                            order = true;
                            lay = true;
                            holdUntil = null;
                            break;
                        case FollowedKind.Changed:
                            var envelope = followed.Change;
                            if (envelope?.Snapshot is not { } change)
                            {
                                continue;
                            }

                            layout.Apply(new ResourceChange
                            {
                                Kind = KindOf(envelope.Kind), Item = ResourceViews.Of(kind, change, time)
                            });
                            order = true;
                            // The ??= keeps the first deadline, so later changes cannot push it
                            // back. A change at 10:00:00 with ChangeInterval of 1s forces rows by
                            // 10:00:01 even if more changes follow.
                            holdUntil ??= time.GetUtcNow() + WatchResources.ChangeInterval;
                            break;
                        case FollowedKind.Interrupted:
                            yield return new ResourceWatchInterrupted { Message = followed.Message ?? string.Empty };
                            break;
                        case FollowedKind.Resumed:
                            yield return new ResourceWatchResumed();
                            break;
                    }
                }

                var now = time.GetUtcNow();

                layout.Join(condition.Usage);

                // A filter edit is held back until FilterPause after FilteredAt. Until then the
                // previously applied filter keeps being used.
                DateTimeOffset? filterUntil = status is null || string.Equals(status.Filter, condition.Filter, StringComparison.Ordinal)
                    ? null
                        : condition.FilteredAt + WatchResources.FilterPause;

                // While hidden, or when Returns changes, pending changes are turned into a full
                // re-lay rather than a marked update.
                if (!condition.Shown || condition.Returns != returns)
                {
                    lay |= order;
                }

                returns = condition.Returns;

                // Emission can wait until UsageAwaitedUntil, but only while the follower is still
                // running.
                var holding = !served
                    && condition.UsageAwaitedUntil > now;

                if (beginning && !holding && (condition.Shown || served))
                {
                    // Lifted comparisons on null deadlines are false, so a null filterUntil or
                    // holdUntil never triggers a lay here.
                    if (status is null || lay || status.Order != condition.Order
                        || !ReferenceEquals(status.Usage, condition.Usage)
                        || filterUntil <= now || holdUntil <= now || served && order)
                    {
                        var filter = filterUntil > now
                            ? status!.Filter
                            : condition.Filter;

                        var rows = layout.Lay(filter, condition.Order, mark: !lay);

                        // The status stores the filter that was actually applied, so a pending
                        // edit still differs from it on the next pass.
                        status = condition with { Filter = filter };

                        order = false;
                        lay = false;
                        holdUntil = null;
                        filterUntil = filterUntil > now ? filterUntil : null;

                        yield return rows;
                    }
                }

                if (served)
                {
                    break;
                }

                // Nothing is scheduled while hidden. In that case only new items or an arrangement
                // change wake the loop.
                var deadline = condition.Shown
                    ? Earliest(Earliest(filterUntil, holdUntil), holding
                            ? condition.UsageAwaitedUntil
                            : null)
                        : null;

                // This token is scoped to one wait and cancelled afterwards, so the losing delay
                // and read waits are released each iteration.
                using var poll = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

                var ready = steps.Reader.WaitToReadAsync(poll.Token).AsTask();
                var wake = deadline is { } until
                    ? Task.Delay(Later(until - now), time, poll.Token)
                    : Task.Delay(Timeout.Infinite, poll.Token);

                var woke = await Task.WhenAny(ready, changed, wake).ConfigureAwait(false);

                await poll.CancelAsync().ConfigureAwait(false);

                // WhenAny does not throw when its tasks are cancelled, so caller cancellation has
                // to be surfaced explicitly.
                cancellationToken.ThrowIfCancellationRequested();

                // A false result means the channel finished without error. One more pass then lays
                // any pending rows before the loop breaks.
                if (ReferenceEquals(woke, ready) && !await ready.ConfigureAwait(false))
                {
                    served = true;
                }
            }
        }
        finally
        {
            // The pump is cancelled and then awaited. Its cancellation is swallowed, but any other
            // exception it raised propagates.
            await stop.CancelAsync().ConfigureAwait(false);

            try
            {
                await pump.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }

    /// <summary>
    /// Completes the channel with any failure, cancellation included, so the reader sees it through
    /// WaitToReadAsync.
    /// </summary>
    private async Task PumpAsync(WatchResources query, ResourceKind kind, string? space,
        ChannelWriter<FollowedResources> steps, CancellationToken cancellationToken)
    {
        try
        {
            await foreach (var item in
                           new ResourceFollower(gateway, time)
                               .FollowAsync(query.Context, kind, space, query.Labels, cancellationToken)
                               .ConfigureAwait(false))
            {
                await steps.WriteAsync(item, cancellationToken).ConfigureAwait(false);
            }

            steps.TryComplete();
        }
        catch (Exception exception)
        {
            steps.TryComplete(exception);
            throw;
        }
    }

    /// <summary>
    /// Returns the earlier of two optional times, or whichever one is present. For example, (null,
    /// t) gives t.
    /// </summary>
    private static DateTimeOffset? Earliest(
        DateTimeOffset? one,
        DateTimeOffset? other)
        => one is { } first && other is { } second
            ? first < second ? first : second
            : one ?? other;

    /// <summary>
    /// An overdue deadline clamps to zero and fires at once. Without the clamp, Task.Delay would
    /// reject the negative span, or treat -1 ms as infinite.
    /// </summary>
    private static TimeSpan Later(TimeSpan wait)
        => wait > TimeSpan.Zero ? wait : TimeSpan.Zero;

    /// <summary>
    /// Any event kind other than Added or Modified is reported as Deleted.
    /// </summary>
    private static ResourceChangeKind KindOf(ResourceEventKind kind) => kind switch
    {
        ResourceEventKind.Added => ResourceChangeKind.Added,
        ResourceEventKind.Modified => ResourceChangeKind.Modified,
        _ => ResourceChangeKind.Deleted
    };

    /// <summary>
    /// Carries the listing's version so a client can tell which list state the snapshot reflects.
    /// </summary>
    private ResourceSnapshot SnapshotOf(ResourceKind kind, ResourceListing listing)
        => new() { List = ResourceViews.ListOf(kind, listing, time), ResourceVersion = listing.Version };
}
