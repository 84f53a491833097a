/*
 * Carries the cluster context, workload kind, namespace, name and replica count for setting a
 * controller's replicas, and is answered with a WorkloadReplicas.
 */
using Jalronor.Sdk.Application.Commands;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// Sets a controller's declared number of replicas.
/// </summary>
public sealed record ScaleWorkload : ICommand<WorkloadReplicas>
{
    public required string Context { get; init; }

    public required string Kind { get; init; }

    public required string Namespace { get; init; }

    public required string Name { get; init; }

    public required int Replicas { get; init; }
}
