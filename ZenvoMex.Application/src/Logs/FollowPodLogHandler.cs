/*
 * Streams a pod's log as contract events by asking the cluster gateway to follow it, starting from
 * the last 500 lines. Each entry becomes a log line, end or refusal event, and the first non-line
 * entry ends the stream. If the gateway's stream runs out first, a closing end event is added
 * unless cancellation was requested.
 */
using System.Runtime.CompilerServices;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Clusters;

namespace ZenvoMex.Application.Logs;

internal sealed class FollowPodLogHandler(IClusterGateway gateway)
    : IStreamQueryHandler<FollowPodLog, Contracts.Logs.PodLogEvent>
{
    public const int TailLines = 500;

    public async IAsyncEnumerable<Contracts.Logs.PodLogEvent> Handle(FollowPodLog query, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        Contracts.Logs.PodLogEvent item;

        var lines = gateway.FollowLogAsync(query.Context, query.Namespace, query.Pod, query.Container, TailLines, query.Previous, query.Timestamps, cancellationToken).WithCancellation(cancellationToken).GetAsyncEnumerator();

        try
        {
            while (await lines.MoveNextAsync())
            {
                var entry = lines.Current;

                switch (entry.Kind)
                {
                    case PodLogEntryKind.Line:
                        item = new Contracts.Logs.LogLine { Text = entry.Text, At = entry.At };
                        break;
                    case PodLogEntryKind.Ended:
                        item = new Contracts.Logs.LogEnded();
                        break;
                    default:
                        item = new Contracts.Logs.PodLogRefused { Refusal = PodLogRefusals.Of(entry) };
                        break;
                }

                yield return item;

                // After an end or refusal the stream stops here, so the trailing end event below
                // is not added.
                if (entry.Kind != PodLogEntryKind.Line) yield break;
            }
        }
        finally
        {
            await lines.DisposeAsync();
        }

        // Reached only when the gateway stream finishes without an end or refusal entry.
        cancellationToken.ThrowIfCancellationRequested();
        yield return new Contracts.Logs.LogEnded();
    }
}
