/*
 * Answers a query for the current replica count of one named workload in a cluster context. The
 * handler resolves the kind name through ResourceKinds and refuses kinds that do not scale.
 * Otherwise it reads the count through the cluster gateway and turns the reading into either a
 * count or a refusal built from the gateway's outcome error.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// Identifies the workload by cluster context, kind name, namespace and name, all four required.
/// </summary>
public sealed record GetWorkloadReplicas : IQuery<WorkloadReplicas>
{
    public required string Context { get; init; }

    public required string Kind { get; init; }

    public required string Namespace { get; init; }

    public required string Name { get; init; }
}

internal sealed class GetWorkloadReplicasHandler : IQueryHandler<GetWorkloadReplicas, WorkloadReplicas>
{
    private readonly IClusterGateway _gateway;

    public GetWorkloadReplicasHandler(IClusterGateway gateway) => _gateway = gateway;

    public async Task<WorkloadReplicas> HandleAsync(GetWorkloadReplicas query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query, nameof(query));

        ResourceKind? kind = ResourceKinds.Named(query.Kind);
        // Unknown kinds and kinds whose Scaling is neither Replicas nor Parallelism are refused as
        // Invalid before any gateway call.
        bool scalable = kind is not null && kind.Scaling is Scaling.Replicas or Scaling.Parallelism;

        if (!scalable)
        {
            return new WorkloadReplicas
            {
                Refusal = WorkloadRefusals.Of(WorkloadRefusalKind.Invalid, $"Telnerix scales no kind named '{query.Kind}'.")
            };
        }

        // kind is non-null here because scalable required it; Parallelism-scaled kinds are read as
        // parallelism, Replicas-scaled kinds as replicas.
        ReplicasReading reading = kind!.Scaling == Scaling.Parallelism
            ? await _gateway.ReadParallelismAsync(query.Context, kind.Type, query.Namespace, query.Name, cancellationToken)
            : await _gateway.ReadReplicasAsync(query.Context, kind.Type, query.Namespace, query.Name, cancellationToken);

        // A reading without a replica value counts as a failure, and its outcome error becomes the
        // refusal, so each result carries either Replicas or Refusal.
        return reading.Replicas is int replicas
            ? new WorkloadReplicas { Replicas = replicas }
            : new WorkloadReplicas { Refusal = WorkloadRefusals.Of(reading.Outcome.Error) };
    }
}
