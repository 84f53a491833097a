using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>Writes a scalable workload's replica count on its cluster and reads back what the cluster says is now
/// set.</summary>
internal sealed class ScaleWorkloadHandler : ICommandHandler<ScaleWorkload, WorkloadReplicas>
{
    private readonly IClusterGateway gateway;

    /// <summary>Carries the command through the cluster gateway.</summary>
    public ScaleWorkloadHandler(IClusterGateway gateway)
    {
        this.gateway = gateway;
    }

    /// <summary>Scales <paramref name="command"/>'s workload, refusing what Telnerix does not scale or a number out of
    /// range before asking the cluster.</summary>
    public async Task<WorkloadReplicas> HandleAsync(ScaleWorkload command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        var kind = ResourceKinds.Named(command.Kind);
        // Only kinds scaled by replicas or parallelism pass. An unknown name yields no kind, which
        // this pattern also refuses, so `kind` is never null below.
        if (kind is not { Scaling: Scaling.Replicas or Scaling.Parallelism })
        {
            return new WorkloadReplicas { Refusal = WorkloadRefusals.Of(WorkloadRefusalKind.KindNotScaled, $"Telnerix scales no kind named '{command.Kind}'.") };
        }

        // A null here means the requested count lies outside the range that the refusal message
        // states.
        var replicas = Replicas.Of(command.Replicas);
        if (replicas is null)
        {
            return new WorkloadReplicas { Refusal = WorkloadRefusals.Of(WorkloadRefusalKind.ReplicasOutOfRange, $"Telnerix scales to a whole number of replicas from 0 to 1000, and was asked for {command.Replicas}.") };
        }

        // Parallelism-scaled kinds get their parallelism set rather than their replica count. Both
        // calls take the same arguments.
        var reading = kind.Scaling is Scaling.Parallelism
            ? await gateway.SetParallelismAsync(command.Context, kind.Type, command.Namespace, command.Name, replicas, cancellationToken)
            : await gateway.ScaleAsync(command.Context, kind.Type, command.Namespace, command.Name, replicas, cancellationToken);
        // When the cluster gives back no count, the gateway's error becomes the refusal, so a
        // count is returned only when the cluster reported one.
        if (reading.Replicas is not { } count)
        {
            return new WorkloadReplicas { Refusal = WorkloadRefusals.Of(reading.Outcome.Error) };
        }

        return new WorkloadReplicas { Replicas = count };
    }
}
