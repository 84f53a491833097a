using System.Runtime.CompilerServices;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// Forwards the manifest stream into the shared <see cref="ManifestWatchSeen"/> holder, yielding the
/// holder each time it keeps a change.
/// </summary>
internal sealed class WatchResourceManifestIntoHandler(IDispatcher dispatcher)
    : IStreamQueryHandler<WatchResourceManifestInto, ManifestWatchSeen>
{
    /// <summary>
    /// Every yield hands back the same holder instance, so a consumer sees its state after the
    /// latest kept change, not a snapshot of each one.
    /// </summary>
    public async IAsyncEnumerable<ManifestWatchSeen> Handle(
        WatchResourceManifestInto query,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        // Changes are applied in stream order; one the holder declines to keep produces no output.
        await foreach (var change in dispatcher.Stream(query.Watch, cancellationToken).ConfigureAwait(false))
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Keep decides both whether the holder changes and whether this step yields anything.
            if (query.Seen.Keep(change))
            {
                yield return query.Seen;
            }
        }
    }
}
