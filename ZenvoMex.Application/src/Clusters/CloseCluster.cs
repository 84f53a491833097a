using ZenvoMex.Application.Resources;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Connections;

namespace ZenvoMex.Application.Clusters;

/// <summary>
/// Closes a cluster: stops its usage sampler and then its timeline recorder, the recorder
/// even when stopping the sampler failed, and afterwards closes its connection and forgets
/// its schema, whatever stopping either of them did.
/// </summary>
public sealed record CloseCluster : ICommand
{
    public required string Context { get; init; }
}

internal sealed class CloseClusterHandler(
    ConnectionLifecycle<KubeContext, OpenCluster> lifecycle,
    ClusterSchemas schemas,
    ZenvoMex.Application.Metrics.UsageSamplers samplers,
    ZenvoMex.Application.Timeline.TimelineRecorders recorders)
    : ICommandHandler<CloseCluster>
{
    public async Task HandleAsync(CloseCluster command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        try
        {
            try
            {
                await samplers.StopAsync(command.Context, cancellationToken);
            }
            finally
            {
                // This runs in a finally so the recorder is stopped even when stopping the sampler
                // threw.
                await recorders.StopAsync(command.Context, cancellationToken);
            }
        }
        finally
        {
            // CancellationToken.None lets the connection close even after the caller's token was
            // cancelled, including when that cancellation made a stop throw.
            await lifecycle.CloseAsync(KubeContext.IdOf(command.Context), CancellationToken.None);
            schemas.Forget(command.Context);
        }
    }
}
