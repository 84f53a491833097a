/*
 * Streams watch events for one resource kind as a sequence that opens with a status event, passes
 * each watched event through, and may end with a closing status. The first move decides the
 * opening: failures become a single Expired or Failed event and end the sequence. Otherwise Opened
 * follows, then each event. Errors reported through Read's callback, or exceptions accepted by
 * Lost, choose the closing event.
 */
using System.Net;
using System.Runtime.CompilerServices;
using k8s;
using k8s.Autorest;
using ZenvoMex.Application.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Infrastructure.Kubernetes;

internal sealed partial class ClusterGateway
{
    /// <summary>Watches resources of a kind in a namespace: first how the watch opened, then its events, last why it ended.</summary>
    private static async IAsyncEnumerable<ResourceEvent> WatchAsync(IKubernetes client, ResourceKind kind, string space, string? selector, string? labels, string? version, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Set by the error callback that Read invokes, and checked only after the loop ends.
        KubernetesException? written = null;
        using WatchResponses.Held held = new();
        IAsyncEnumerator<ResourceEvent> enumerator;
        ValueTask<bool> first;
        using (held.Enter())
        {
            // The enumerator is created and its first move started inside held.Enter's scope,
            // while the await happens after that scope is disposed.
            enumerator = ResourceWatches.Read(client, kind, space, selector, labels, version, error => written = error as KubernetesException, cancellationToken).GetAsyncEnumerator(cancellationToken);
            first = enumerator.MoveNextAsync();
        }

        await using (enumerator)
        {
            bool pending = false;
            ResourceEvent? opening = null;
            try
            {
                pending = await first;
            }
            catch (HttpOperationException ex) when (ex.Response.StatusCode == HttpStatusCode.Gone)
            {
                // A 410 Gone on opening gives Expired rather than Failed, and no Opened event
                // follows.
                opening = ResourceEvent.Expired();
            }
            catch (HttpOperationException ex)
            {
                opening = ResourceEvent.Failed(Said(ex));
            }
            catch (Exception ex) when (Lost(ex, cancellationToken))
            {
                opening = ResourceEvent.Failed(Innermost(ex).Message);
            }

            if (opening is not null)
            {
                yield return opening;
                yield break;
            }

            yield return ResourceEvent.Opened();

            Exception? dropped = null;
            while (pending)
            {
                // Each event is yielded before the next move, so the consumer receives it before
                // any later failure.
                yield return enumerator.Current;
                try
                {
                    // Only exceptions accepted by Lost end the loop here; others propagate to the
                    // consumer.
                    pending = await enumerator.MoveNextAsync();
                }
                catch (Exception ex) when (Lost(ex, cancellationToken))
                {
                    dropped = ex;
                    pending = false;
                }
            }

            // A callback error takes precedence over a dropped exception, so status 410 gives
            // Expired even if a move also threw. If neither is set, no closing event is added.
            if (written is { Status.Code: 410 }) yield return ResourceEvent.Expired();
            else if (written is not null) yield return ResourceEvent.Failed(written.Status?.Message ?? written.Message);
            else if (dropped is not null) yield return ResourceEvent.Failed(Innermost(dropped).Message);
        }
    }
}
