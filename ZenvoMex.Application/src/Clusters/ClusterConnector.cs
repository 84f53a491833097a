using Jalronor.Sdk.Domain;
using Jalronor.Sdk.Desktop.Connections;
using ZenvoMex.Domain.Clusters;

namespace ZenvoMex.Application.Clusters;

/// <summary>
/// The connector behind the application's connection registry: it opens a cluster
/// through the gateway and closes it through the same gateway.
/// </summary>
internal sealed class ClusterConnector(IClusterGateway gateway) : IConnector<KubeContext, OpenCluster>
{
    public async Task<ConnectionAttempt<OpenCluster>> ConnectAsync(
        ConnectionRequest<KubeContext> request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);

        // The name is captured so that the close callback closes the same context that was opened.
        var name = request.Target.Name;
        var opened = await gateway.OpenAsync(name, cancellationToken);
        if (opened.Outcome.Error is { } error)
        {
            return ConnectionAttempt<OpenCluster>.Refused(ConnectionRefusals.Of(error));
        }

        // A success without a server breaks the gateway's answer shape, so it throws rather than
        // returning a refusal.
        var server = opened.Server
            ?? throw new InvalidOperationException(
                $"The cluster of '{name}' was opened without its server.");

        return ConnectionAttempt<OpenCluster>.Opened(new OpenCluster(
            server,
            opened.Namespaces,
            () =>
            {
                // Closing is synchronous here; the callback only wraps it in a completed
                // ValueTask.
                gateway.Close(name);
                return ValueTask.CompletedTask;
            }));
    }

    /// <summary>
    /// Probes the drafted context carried by <paramref name="request"/>, one not yet written
    /// to the kubeconfig, and keeps nothing open.
    /// </summary>
    public async Task<ConnectionAttempt<OpenCluster>> TestAsync(
        ConnectionRequest<KubeContext> request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Only a drafted context that is not yet written to the kubeconfig is tested; a target
        // without one throws.
        var context = request.Target.Unwritten
            ?? throw new InvalidOperationException($"Only a context drafted, not yet written, is tested.");

        var tested = await gateway.TestAsync(context, cancellationToken);
        if (tested.Outcome.Error is { } error)
        {
            return ConnectionAttempt<OpenCluster>.Refused(ConnectionRefusals.Of(error));
        }

        var server = tested.Server
            ?? throw new InvalidOperationException(
                $"The cluster tested answered without its server.");

        // No namespaces and no close callback, because a test keeps nothing open.
        return ConnectionAttempt<OpenCluster>.Opened(new OpenCluster(server, null, null));
    }
}
