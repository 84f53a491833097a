using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Channels;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Domain;
using Jalronor.Sdk.Desktop.Network;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Forwarding;
using ZenvoMex.Domain.Forwarding;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Forwarding;

/// <summary>Holds a port of the machine for a pod of a cluster, and lends its connections.</summary>
/// <remarks>
/// Two things are raced until one ends: the accepting of the machine's connections, and the life
/// of the pod. A pod that moves on still holds the port open, and points it at nothing — so the
/// pod's life stays watched, and the forward ends as soon as the pod is gone. Ending the forward
/// lets the port go, and closes the connections still open.
/// </remarks>
internal sealed class ForwardPortHandler : IStreamCommandHandler<ForwardPort, PortForwardEvent>
{
    /// <summary>The whole of a forward: who is talked to, and how.</summary>
    private sealed record Target
    {
        public required string Context { get; init; }
        public required string Namespace { get; init; }
        public required string Pod { get; init; }
        public required int Port { get; init; }
    }

    private readonly IClusterGateway gateway;

    private readonly ILoopbackListeners loopback;
    private readonly TimeProvider time;

    public ForwardPortHandler(IClusterGateway gateway, ILoopbackListeners loopback, TimeProvider time)
    {
        this.gateway = gateway;
        this.loopback = loopback;
        this.time = time;
    }

    /// <summary>The most events waiting for the reader before whoever tells them waits too.</summary>
    /// <remarks>A connection itself is never queued — the open set below is what holds them.</remarks>
    internal const int TheMostEventsWaiting = 64;

    /// <summary>The pause after a bound that was refused, before giving it another go.</summary>
    internal static readonly TimeSpan TheRefusalPause = TimeSpan.FromMilliseconds(20);

    /// <summary>
    /// The errors of one connection alone. Anything else is of the forward itself, and ends it with it.
    /// </summary>
    /// <param name="error">The code one connection was declined with.</param>
    /// <returns><c>true</c> when the connection, and not the forward, is the one whose error it is.</returns>
    private static bool OfOneConnection(SocketError error) =>
        error is SocketError.Interrupted or SocketError.TooManyOpenSockets
            or SocketError.ConnectionAborted or SocketError.ConnectionReset
            or SocketError.NoBufferSpaceAvailable;

    public async IAsyncEnumerable<PortForwardEvent> Handle(
        ForwardPort command,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // An async iterator runs none of its body until the first MoveNextAsync, so a null command
        // or a bad target throws there, not when Handle is called.
        ArgumentNullException.ThrowIfNull(command);

        var target = ForwardTargets.Of(command.Kind);
        var forward = PortForward.Of(target, command.Namespace, command.Name, command.RemotePort,
                command.LocalPort)
            ?? throw new ArgumentException(
                "The forward names no target, or a port out of its range.", nameof(command));

        var resolution = await gateway.ResolveForwardAsync(
                command.Context, forward.Kind, forward.Namespace, forward.Name, forward.RemotePort,
                cancellationToken);

        // A resolution that failed is told as the one Failed event, before any port of the machine
        // is held.
        if (resolution.Outcome.Error is { } resolutionFailed)
        {
            yield return new Failed { Refusal = PortForwardRefusals.Of(resolutionFailed) };
            yield break;
        }

        // With no error the resolution is taken to name its pod.
        var pod = resolution.Pod!;
        var listening = loopback.Listen(forward.LocalPort);

        // A refused listening leaves nothing started and nothing to let go, so the iterator ends
        // right after telling it.
        if (listening.Refusal is { } refusal)
        {
            yield return new Failed
            {
                Refusal = RefusalOf(refusal, forward.LocalPort, listening.Outcome.Error!.Message),
            };
            yield break;
        }

        var listener = listening.Listener!;
        // Past 64 unread events a writer waits; every writer waits with stop, so no writer
        // outlasts the forward's ending. Only this method reads.
        var events = Channel.CreateBounded<PortForwardEvent>(
            new BoundedChannelOptions(TheMostEventsWaiting)
            {
                FullMode = BoundedChannelFullMode.Wait,
                SingleReader = true,
            });

        // Linked so the caller's cancelling reaches the accepting and the watching, while the
        // finally can cancel them without touching the caller's token.
        using var stop = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The port is the one the resolution gave, which need not be the one the command asked
        // for.
        var aimed = new Target
        {
            Context = command.Context,
            Namespace = forward.Namespace,
            Pod = pod,
            Port = resolution.Port,
        };

        // Used as a set; the value means nothing. The finally closes every stream in it.
        var open = new System.Collections.Concurrent.ConcurrentDictionary<Stream, bool>();
        // Both start before Listening is handed out, so events of early connections wait in the
        // channel.
        var accepting = AcceptAsync(listener, aimed, open, events.Writer, stop.Token);
        var watching = WatchThePodAsync(aimed, events.Writer, stop.Token);

        try
        {
            yield return new Listening { LocalPort = listener.Port, Pod = pod };

            // Read with the caller's token: cancelling ends the loop by exception, and the finally
            // still runs.
            await foreach (var happened in events.Reader.ReadAllAsync(cancellationToken))
            {
                yield return happened;

                // Only the watching tells Failed here, when the pod is gone, so the forward ends
                // on it.
                if (happened is Failed)
                {
                    yield break;
                }
            }
        }
        finally
        {
            // The gone pod is the reader's end of the loop; who is left is no longer listened to,
            // and the port is let go before anything else waits on it.
            await stop.CancelAsync();
            // Cancelled first, so the accept loop's filters see stop set when the listener's
            // disposal throws at it.
            await listener.DisposeAsync();

            // Every connection open is closed too; after that nothing is left to wait on.
            foreach (var client in open.Keys)
            {
                // Closing the stream makes the gateway's ForwardAsync fail or return, and
                // CarryAsync swallows that failure.
                await client.DisposeAsync();
            }

            // Any error the accepting or watching did not swallow is thrown from here, out of the
            // finally.
            await Task.WhenAll(accepting, watching);
        }
    }

    /// <summary>What a refusal of the port said, in what the desktop said of it.</summary>
    /// <param name="refusal">What the machine refused the listening for.</param>
    /// <param name="port">The port the listening was asked for.</param>
    /// <param name="message">What the machine said when it gave up.</param>
    private static PortForwardRefusal RefusalOf(LoopbackRefusal refusal, int port, string message) => refusal switch
    {
        LoopbackRefusal.AddressInUse => new PortForwardRefusal
        {
            Kind = PortForwardRefusalKind.LocalPortInUse,
            Message = $"The port {port} of the machine is in use: {message}",
        },

        LoopbackRefusal.PermissionDenied => new PortForwardRefusal
        {
            Kind = PortForwardRefusalKind.LocalPortInUse,
            Message = $"The port {port} of the machine may not be listened on: {message}",
        },

        _ => new PortForwardRefusal
        {
            Kind = PortForwardRefusalKind.RequestFailed,
            Message = message,
        },
    };

    /// <summary>
    /// Hands each connection of the machine to the cluster, and holds the port for the pod for as
    /// long as it is asked to.
    /// </summary>
    /// <param name="listener">The machine's side of the port.</param>
    /// <param name="target">The pod the port is for.</param>
    /// <param name="open">Whoever is connected to the port now, and still in the conversation.</param>
    /// <param name="events">Where what happens to a connection is told.</param>
    /// <param name="stop">When the port is to be let go too.</param>
    /// <returns>When the port is let go.</returns>
    private async Task AcceptAsync(
        ILoopbackListener listener,
        Target target,
        System.Collections.Concurrent.ConcurrentDictionary<Stream, bool> open,
        ChannelWriter<PortForwardEvent> events,
        CancellationToken stop)
    {
        var connections = new System.Collections.Concurrent.ConcurrentDictionary<Task, bool>();

        try
        {
            while (true)
            {
                // Outside the inner try: if the accept throws before it can be awaited, the outer
                // catch takes it, and only once stop is set.
                var accepted = listener.AcceptAsync(stop);

                Stream client;

                try
                {
                    client = await accepted;
                }
                catch (Exception failure) when (
                    (failure is ObjectDisposedException or OperationCanceledException)
                    && stop.IsCancellationRequested)
                {
                    break;
                }
                catch (SocketException declined) when (OfOneConnection(declined.SocketErrorCode))
                {
                    // One connection was declined, not the port; the next one gets its chance.
                    await Task.Delay(TheRefusalPause, time, CancellationToken.None);
                    continue;
                }

                // Added before carrying starts, so a connection accepted just before the ending is
                // still closed by the finally.
                open[client] = true;

                // Each of its own, so a talk that waits holds back no other's — and the one kept of
                // it is only to tell that nothing of this port is still going.
                var serving = CarryAsync(client, target, events, stop);

                connections[serving] = true;

                // On a task that has already finished, the continuation runs at once, so both
                // entries are removed either way.
                _ = serving.ContinueWith(
                    done =>
                    {
                        connections.TryRemove(done, out _);
                        open.TryRemove(client, out _);
                    },
                    CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default);
            }
        }
        catch (ObjectDisposedException) when (stop.IsCancellationRequested)
        {
            // The accepting raced the forward's ending; the one left to tell is the port itself.
        }
    }

    /// <summary>
    /// Carries one connection of the machine to its pod, until it is spoken out — by either end.
    /// </summary>
    /// <remarks>
    /// The connection is its pod's business alone: one that fails is told to the desktop as a
    /// closed connection and no more — it is a connection, not the forward — and the pod being
    /// actually gone shows next on its own.
    /// </remarks>
    /// <param name="client">The connection of the machine's side, idle until it is decided.</param>
    /// <param name="target">The pod it is for.</param>
    /// <param name="events">Where what happened is told.</param>
    /// <param name="stop">When it is settled too.</param>
    private async Task CarryAsync(
        Stream client,
        Target target,
        ChannelWriter<PortForwardEvent> events,
        CancellationToken stop)
    {
        try
        {
            await TellAsync(events, new ConnectionOpened(), stop);

            // The stream is disposed whether ForwardAsync returns or throws.
            await using (client)
            {
                await gateway.ForwardAsync(target.Context, target.Namespace, target.Pod, target.Port,
                        client, stop);
            }
        }
        catch (Exception failed) when (failed
            is OperationCanceledException or IOException or System.ComponentModel.Win32Exception
            or ObjectDisposedException)
        {
            // The connection is all there was of it: the port holds, and the next connection of
            // the machine gets its chance at the pod.
        }
        finally
        {
            // Told from finally, so a connection that failed is also told as closed. Once stop is
            // set, the telling gives up rather than wait on a reader that is gone.
            await TellAsync(events, new ConnectionClosed(), stop);
        }
    }

    /// <summary>Puts one thing that happened on the outside of the forward, unless it is all over.</summary>
    /// <param name="events">Where it is put.</param>
    /// <param name="happened">What happened.</param>
    /// <param name="stop">When there is nothing left to tell.</param>
    private static async ValueTask TellAsync(
        ChannelWriter<PortForwardEvent> events,
        PortForwardEvent happened,
        CancellationToken stop)
    {
        try
        {
            // Waits while 64 events are unread.
            await events.WriteAsync(happened, stop);
        }
        catch (Exception failure) when (failure
            is OperationCanceledException or ChannelClosedException)
        {
            // Whoever had the event is no longer listening; there is nothing left to say it to.
        }
    }

    /// <summary>Follows the forward's pod, and names the event it is gone by.</summary>
    /// <param name="target">The pod the port is for.</param>
    /// <param name="events">Where what happens is named.</param>
    /// <param name="stop">When nothing is listened to any more.</param>
    private async Task WatchThePodAsync(
        Target target,
        ChannelWriter<PortForwardEvent> events,
        CancellationToken stop)
    {
        try
        {
            // The pod's life alone is what the port is watched by — its images and statuses and
            // events cost nothing of it, and the port is not their service.
            var follower = new ResourceFollower(gateway, time) { MetadataOnly = true, Name = target.Pod };

            await foreach (var followed in follower
                .FollowAsync(target.Context, ResourceKinds.Pods, target.Namespace, null, stop)
                .WithCancellation(stop))
            {
                // Three answers: null is a listing that failed, true is the pod gone, and false is
                // still there or none of its business.
                bool? gone = followed.Kind switch
                {
                    FollowedKind.Listed => followed.Listing!.Outcome.IsFailure
                        ? default(bool?)
                        : !followed.Listing.Items.Any(item => item.Name == target.Pod),
                    FollowedKind.Changed => followed.Change is
                    {
                        // Checked by name too, so the deletion of another pod does not end this
                        // forward.
                        Kind: ResourceEventKind.Deleted, Snapshot: { } deleted,
                    } && deleted.Name == target.Pod,
                    _ => false,
                };

                // A failed listing ends only the watching. The port stays held and no Failed is
                // told.
                if (gone is null)
                {
                    return;
                }

                if (!gone.Value)
                {
                    continue;
                }

                await TellAsync(events,
                    new Failed
                    {
                        Refusal = new PortForwardRefusal
                        {
                            Kind = PortForwardRefusalKind.PodNotFound,
                            Message = $"The pod '{target.Pod}' in '{target.Namespace}' is gone.",
                        },
                    },
                    stop);
                // The pod is told gone once, and nothing more is watched after that.
                return;
            }
        }
        catch (OperationCanceledException) when (stop.IsCancellationRequested)
        {
            // Whatever is watched for is no longer wanted; there is nothing left to say.
        }
    }
}
