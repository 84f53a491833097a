using System.Runtime.CompilerServices;
using System.Threading.Channels;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Logs;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Logs;

/// <summary>Follows every pod of a Deployment, StatefulSet, DaemonSet, ReplicaSet, or Job.</summary>
/// <remarks>
/// Kubernetes does not show a workload's logs as its own thing, so Telnerix
/// finds the running pods that belong to the workload and follows them all,
/// merged into one stream. It watches every pod because a rollout replaces
/// them.
///
/// A stream handler, not a query handler: following is unending, so a query's
/// answer - loaded to the end - never suits it.
/// </remarks>
internal sealed class FollowWorkloadLogHandler(IDispatcher dispatcher, IClusterGateway gateway, TimeProvider time)
    : IStreamQueryHandler<FollowWorkloadLog, WorkloadLogEvent>
{
    public const int MostPods = 20;

    public const int MostWaiting = 1000;

    // How long after a pod's read ended to read again, when asked - a pod that
    // has gone goes on being asked for, and stops answering, for a while.
    public static readonly TimeSpan ReadAgainAfter = TimeSpan.FromSeconds(2);

    // The longest between two readings. A quiet period is a stable reading, so
    // the wait is only ever a back-off that settles here; and as long as it
    // stays short, switching a pod's log off and back on again is at most this
    // late - there is no command for it, and the switch only shows up in the
    // next reading.
    public static readonly TimeSpan ReadAgainAtMostAfter = TimeSpan.FromSeconds(60);

    /// <summary>
    /// The only kinds followed. Any other kind, or a name ResourceKinds does not know, is refused
    /// before the cluster is asked anything.
    /// </summary>
    private static readonly IReadOnlyList<ResourceKind> TheWorkloads =
    [
        ResourceKinds.Deployments,
        ResourceKinds.StatefulSets,
        ResourceKinds.DaemonSets,
        ResourceKinds.ReplicaSets,
        ResourceKinds.Jobs
    ];

    public async IAsyncEnumerable<WorkloadLogEvent> Handle(
        FollowWorkloadLog query, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // An async iterator's body runs only once enumeration starts, so a null query throws on
        // the first MoveNextAsync, not at the call.
        ArgumentNullException.ThrowIfNull(query);

        // Refused here rather than through Of: Of is for what a cluster hands
        // back, and this is the one refusal that the cluster is never asked.
        if (ResourceKinds.Named(query.Kind) is not { } kind || !TheWorkloads.Contains(kind))
        {
            yield return new WorkloadLogRefused
            {
                Refusal = new PodLogRefusal
                {
                    Kind = PodLogRefusalKind.Unsupported,
                    Message = $"Telnerix follows the pods of no kind named '{query.Kind}'."
                }
            };
            yield break;
        }

        // The workload's labels, read once, before anything is followed: every
        // pod is then followed by labels, not by the owners the pods have then.
        var reading = await gateway.ReadSelectorAsync(query.Context, kind.Type, query.Namespace, query.Name, cancellationToken);
        // With no selector the labels could not be read, so the refusal comes from the reading's
        // error and nothing is followed.
        if (reading.Selector is null)
        {
            yield return new WorkloadLogRefused { Refusal = PodLogRefusals.Of(reading.Outcome.Error) };
            yield break;
        }

        // Bounded so a slow reader holds the pod reads back: once 1000 entries wait unread,
        // writers wait rather than drop lines.
        var channel = Channel.CreateBounded<WorkloadLogEvent>(new BoundedChannelOptions(MostWaiting)
        {
            SingleReader = true,
            FullMode = BoundedChannelFullMode.Wait
        });

        // Every pod's reads, over one client, until asked to stop. The stream's
        // cancellation is linked to this source, so either one stops them.
        using var stop = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // Started but not awaited here, so the pods are read alongside the loop below that drains
        // them.
        var follows = new WorkloadPods(dispatcher, query, reading.Selector, channel.Writer, time).FollowAsync(stop.Token);

        try
        {
            await foreach (var entry in channel.Reader.ReadAllAsync(cancellationToken))
            {
                yield return entry;
            }
        }
        finally
        {
            // This also runs when the consumer stops early. Cancelling first is what lets the
            // unending follows end, and awaiting them afterwards keeps no read running past the
            // stream.
            await stop.CancelAsync();
            await follows;
        }
    }

    private readonly IDispatcher dispatcher = dispatcher;
    private readonly IClusterGateway gateway = gateway;
    private readonly TimeProvider time = time;
}
