/*
 * The record carries only the inner watch query, and its handler re-streams that query through the
 * dispatcher, so events arrive lazily and in their original order. Each row batch is rebuilt with
 * its rows keyed by each row's Key and its other fields copied across, while any other event type
 * is yielded as the same object.
 */
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Ui.Screens.Cluster;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// Streams the watch events of one resource kind, replacing each laid-out row batch with a
/// table-ready <see cref="ResourceTableLaid"/> and passing every other event through unchanged.
/// </summary>
internal sealed record WatchResourceTable : IStreamQuery<ResourceWatchEvent>
{
    /// <summary>
    /// Dispatched unchanged as the inner stream query; being required, every initializer has to set
    /// it.
    /// </summary>
    public required WatchResources Watch { get; init; }
}

internal sealed class WatchResourceTableHandler(IDispatcher dispatcher)
    : IStreamQueryHandler<WatchResourceTable, ResourceWatchEvent>
{
    public async IAsyncEnumerable<ResourceWatchEvent> Handle(
        WatchResourceTable query,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        // The same token goes to the inner stream, so cancelling the outer enumeration also ends
        // the inner one.
        await foreach (var change in dispatcher.Stream(query.Watch, cancellationToken).ConfigureAwait(false))
        {
            if (change is ResourceRowsLaid laid)
            {
                yield return new ResourceTableLaid
                {
                    Rows = Jalronor.Sdk.Ui.Components.Tables.TableRows<ResourceRowView>.Of(laid.Rows, static row => row.Key),
                    Changed = laid.Changed,
                    Total = laid.Total,
                    Filter = laid.Filter,
                    IsTruncated = laid.IsTruncated,
                    Refusal = laid.Refusal,
                };
                // Skips the pass-through below, so a row batch is never yielded twice.
                continue;
            }

            yield return change;
        }
    }
}
