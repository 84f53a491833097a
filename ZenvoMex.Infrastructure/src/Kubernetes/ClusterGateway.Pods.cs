/*
 * Runs pod operations against the cluster client held for a context: listing a pod's containers,
 * reading its log, listing declared ports, resolving and carrying port forwards, and starting
 * terminals. Each method first looks up the context's client and returns a failed result when
 * there is none, instead of throwing. Otherwise it calls the Kubernetes API and turns the failures
 * that `Answered` accepts into failed results, mapped through `ErrorOf`. `ResolveForwardAsync`
 * yields a pod name and port of the shape `ForwardAsync` takes, and `ForwardAsync` then carries
 * one stream over a port-forward socket. `ExecAsync` opens an exec socket and hands it to a
 * terminal session.
 */
using System.Net.WebSockets;
using k8s;
using k8s.Autorest;
using ZenvoMex.Application.Forwarding;
using ZenvoMex.Application.Logs;
using ZenvoMex.Application.Terminals;
using ZenvoMex.Contracts.Terminals;
using ZenvoMex.Domain.Forwarding;
using ZenvoMex.Domain.Resources;
using Jalronor.Sdk.Domain;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>The gateway's calls on pods: containers, logs, ports, forwards and terminals.</summary>
internal sealed partial class ClusterGateway
{
    /// <summary>
    /// Reads the whole pod and lets `PodLogs.ContainersOf` pick the containers out of it. Failures
    /// the filter does not accept propagate to the caller.
    /// </summary>
    public async Task<PodContainersReading> ListContainersAsync(string context, string? @namespace, string pod, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(pod);
        // An unknown or closed context is a failed reading under the pod type, not an exception.
        if (ClientOf(context) is not { } client)
        {
            return PodContainersReading.Failed(ResourceErrors.Failed(ResourceKinds.Pods.Type, NotOpen(context)));
        }

        try
        {
            var read = await client.CoreV1.ReadNamespacedPodAsync(pod, SpaceOf(@namespace), cancellationToken: cancellationToken);
            return PodContainersReading.Read(PodLogs.ContainersOf(read));
        }
        catch (Exception failure) when (Answered(failure, cancellationToken))
        {
            return PodContainersReading.Failed(ErrorOf(ResourceKinds.Pods.Type, failure));
        }
    }

    /// <summary>
    /// `previous` asks the API server for the log of the container's previous instance, and
    /// `timestamps` has it prefix each line with its time.
    /// </summary>
    public async Task<PodLogReading> ReadLogAsync(string context, string? @namespace, string pod, string container, bool previous, bool timestamps, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(pod);
        ArgumentNullException.ThrowIfNull(container);
        if (ClientOf(context) is not { } client)
        {
            return PodLogReading.Refused(PodLogEntry.Refused(PodLogEntryKind.Failed, NotOpen(context)));
        }

        try
        {
            // The same read as a follow, without the follow: the log as it stands.
            var log = await client.CoreV1.ReadNamespacedPodLogAsync(
                pod, SpaceOf(@namespace), container, follow: false, previous: previous, timestamps: timestamps,
                cancellationToken: cancellationToken);
            return PodLogReading.Read(log);
        }
        catch (HttpOperationException failure)
        {
            // The API server's status message is preferred because it says why the read was
            // refused. `Said` is the fallback when the body gives no status or no message. Only
            // this catch maps answered HTTP failures here, so a `JsonException` is not turned into
            // a refusal by this method.
            return PodLogReading.Refused(PodLogs.RefusalOf(
                failure.Response.StatusCode, ApiStatus.Of(failure.Response.Content)?.Message ?? Said(failure)));
        }
        catch (Exception failure) when (Lost(failure, cancellationToken))
        {
            return PodLogReading.Refused(PodLogEntry.Refused(PodLogEntryKind.Failed, Innermost(failure).Message));
        }
    }

    /// <summary>
    /// A service's ports come from the service object, and any other target kind is read as a pod.
    /// </summary>
    public async Task<DeclaredPortsReading> ListPortsAsync(string context, ForwardTargetKind kind, string? @namespace, string name, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(name);
        // The type is worked out before the client check, so even the not-open error names a
        // service or a pod as asked.
        var type = TypeOf(kind);
        if (ClientOf(context) is not { } client)
        {
            return DeclaredPortsReading.Failed(ResourceErrors.Failed(type, NotOpen(context)));
        }

        try
        {
            return DeclaredPortsReading.Read(kind == ForwardTargetKind.Service
                ? PortForwards.PortsOf(await client.CoreV1.ReadNamespacedServiceAsync(name, SpaceOf(@namespace), cancellationToken: cancellationToken))
                : PortForwards.PortsOf(await client.CoreV1.ReadNamespacedPodAsync(name, SpaceOf(@namespace), cancellationToken: cancellationToken)));
        }
        catch (Exception failure) when (Answered(failure, cancellationToken))
        {
            return DeclaredPortsReading.Failed(ErrorOf(type, failure));
        }
    }

    /// <summary>
    /// Turns a forward target into the pod and port a forward actually connects to. A pod maps to
    /// itself at the same port, and a service maps to one ready pod behind it.
    /// </summary>
    public async Task<ForwardResolution> ResolveForwardAsync(string context, ForwardTargetKind kind, string? @namespace, string name, int port, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(name);
        var type = TypeOf(kind);
        if (ClientOf(context) is not { } client)
        {
            return ForwardResolution.Failed(ResourceErrors.Failed(type, NotOpen(context)));
        }

        var space = SpaceOf(@namespace);
        try
        {
            // Every kind other than Service takes the pod path.
            if (kind != ForwardTargetKind.Service)
            {
                // A pod forwards to itself, once it is there.
                var pod = await client.CoreV1.ReadNamespacedPodAsync(name, space, cancellationToken: cancellationToken);
                // A set deletion timestamp means the pod is terminating, so it is reported as not
                // found rather than forwarded to.
                return pod.Metadata.DeletionTimestamp is null
                    ? ForwardResolution.Resolved(name, port)
                    : ForwardResolution.Failed(ResourceErrors.NotFound(type, $"The pod '{name}' is going away."));
            }

            // A service forwards to one of the running pods its selector picks, at the port its
            // own port targets there.
            var service = await client.CoreV1.ReadNamespacedServiceAsync(name, space, cancellationToken: cancellationToken);
            if (PortForwards.SelectorOf(service) is not { } selector)
            {
                return ForwardResolution.Failed(ResourceErrors.Failed(type, $"The service '{name}' selects no pods."));
            }

            // The field and label selectors narrow the listing on the server, so only running pods
            // the service selects come back.
            var pods = await client.CoreV1.ListNamespacedPodAsync(space, fieldSelector: PortForwards.TheRunning, labelSelector: selector, cancellationToken: cancellationToken);
            // A null item list counts as empty and ends in the "no pod is ready" result.
            if (PortForwards.ReadyOf(pods.Items ?? []) is not { } ready)
            {
                return ForwardResolution.Failed(ResourceErrors.NotFound(type, $"No pod of the service '{name}' is ready."));
            }

            // `TargetOf` gets the chosen pod as well, so the port it yields is the one on that
            // pod. For a service port 80 that targets 8080, the result is the ready pod's name
            // with 8080. A port the service does not declare fails.
            return PortForwards.TargetOf(service, port, ready) is { } target
                ? ForwardResolution.Resolved(ready.Metadata.Name, target)
                : ForwardResolution.Failed(ResourceErrors.Failed(type, $"The service '{name}' has no port {port}."));
        }
        catch (Exception failure) when (Answered(failure, cancellationToken))
        {
            return ForwardResolution.Failed(ErrorOf(type, failure));
        }
    }

    /// <summary>
    /// Forwards a single port over one socket. The connection stays the caller's, because only the
    /// socket is disposed here.
    /// </summary>
    public async Task<Result> ForwardAsync(string context, string? @namespace, string pod, int port, Stream connection, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(pod);
        ArgumentNullException.ThrowIfNull(connection);
        var type = ResourceKinds.Pods.Type;
        if (ClientOf(context) is not { } client)
        {
            return Result.Failure(ResourceErrors.Failed(type, NotOpen(context)));
        }

        WebSocket socket;
        try
        {
            // The socket is opened for the one port requested.
            socket = await client.WebSocketNamespacedPodPortForwardAsync(pod, SpaceOf(@namespace), [port], TheChannels, cancellationToken: cancellationToken);
        }
        catch (Exception failure) when (Answered(failure, cancellationToken) || failure is WebSocketException)
        {
            return Result.Failure(ErrorOf(type, failure));
        }

        using (socket)
        {
            // What the pod said on the error channel is why the connection failed there.
            var said = await PortForwardTunnel.CarryAsync(socket, connection, cancellationToken);
            // An empty error channel means the tunnel closed without a complaint from the pod.
            return said.Length == 0 ? Result.Success() : Result.Failure(ResourceErrors.Failed(type, said));
        }
    }

    /// <summary>
    /// Opens a TTY exec with stdin, stdout and stderr all attached, so the session can act as an
    /// interactive terminal.
    /// </summary>
    public async Task<PodExecution> ExecAsync(string context, string? @namespace, string pod, string? container, IReadOnlyList<string> command, TerminalSize size, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(pod);
        ArgumentNullException.ThrowIfNull(command);
        ArgumentNullException.ThrowIfNull(size);
        var type = ResourceKinds.Pods.Type;
        if (ClientOf(context) is not { } client)
        {
            return PodExecution.Failed(ResourceErrors.Failed(type, NotOpen(context)));
        }

        WebSocket socket;
        try
        {
            socket = await client.WebSocketNamespacedPodExecAsync(
                pod, SpaceOf(@namespace), command, container!, stderr: true, stdin: true, stdout: true, tty: true,
                webSocketSubProtocol: TheChannels, cancellationToken: cancellationToken);
        }
        catch (Exception failure) when (Answered(failure, cancellationToken) || failure is WebSocketException)
        {
            return PodExecution.Failed(ErrorOf(type, failure));
        }

        // The session owns the socket from here on, and lets go of it on every path.
        var (session, said) = await PodTerminalSession.StartAsync(
            socket, size, TheExecGrace, _time, $"{pod}/{container}", _log, cancellationToken);
        // A non-null session means the command started, and its socket now lives inside it.
        if (session is not null)
        {
            return PodExecution.Started(session);
        }

        // A shell that is not in the image ends at once and says so.
        var error = ResourceErrors.Failed(type, said);
        // Only a message `PodTerminals` recognises as a missing program becomes `NotFound`, and
        // every other start failure stays `Failed`.
        return PodTerminals.IsAMissingProgram(said) ? PodExecution.NotFound(error) : PodExecution.Failed(error);
    }

    /// <summary>The type a forward's target kind stands for.</summary>
    private static ResourceType TypeOf(ForwardTargetKind kind) =>
        kind == ForwardTargetKind.Service ? ResourceKinds.Services.Type : ResourceKinds.Pods.Type;
}
