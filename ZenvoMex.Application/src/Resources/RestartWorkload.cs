using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>An order for the pods of one workload on a cluster's API to be cycled.</summary>
public sealed record RestartWorkload : ICommand<WorkloadRestart>
{
    /// <summary>The context of the cluster the workload is on.</summary>
    public required string Context { get; init; }

    /// <summary>The kind of workload restarted, by the name given it.</summary>
    public required string Kind { get; init; }

    /// <summary>The namespace the workload is in.</summary>
    public required string Namespace { get; init; }

    /// <summary>The workload restarted.</summary>
    public required string Name { get; init; }
}

internal sealed class RestartWorkloadHandler(IClusterGateway gateway, TimeProvider time)
    : ICommandHandler<RestartWorkload, WorkloadRestart>
{
    public async Task<WorkloadRestart> HandleAsync(RestartWorkload command, CancellationToken cancellationToken)
    {
        // A null command throws rather than being returned as a refusal.
        ArgumentNullException.ThrowIfNull(command);

        // Only a kind known to be restartable is restarted.
        if (ResourceKinds.Named(command.Kind) is not { Restartable: true } kind)
        {
            // A kind that is unknown or not restartable is refused before the gateway is called,
            // so the cluster is never contacted.
            return new WorkloadRestart
            {
                Refusal = WorkloadRefusals.Of(
                    WorkloadRefusalKind.Failed,
                    $"Telnerix restarts no kind named '{command.Kind}'."),
            };
        }

        // The restart is stamped with one instant read from the injected clock; a fixed
        // TimeProvider gives a fixed stamp.
        var restart = await gateway.RestartAsync(
            command.Context,
            kind.Type,
            command.Namespace,
            command.Name,
            time.GetUtcNow(),
            cancellationToken);

        // A result with no Refusal means the restart was accepted.
        return restart.Error is { } error
            ? new WorkloadRestart { Refusal = WorkloadRefusals.Of(error) }
            : new WorkloadRestart();
    }
}
