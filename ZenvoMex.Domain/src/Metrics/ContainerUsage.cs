namespace ZenvoMex.Domain.Metrics;

/// <summary>
/// How much one container is using at this moment — <c>kubectl top pods --containers</c>
/// or its Metrics API equivalent. Usage is kept per container, so a pod with a sidecar
/// shows up once for each of its containers.
/// </summary>
public sealed record ContainerUsage
{
    /// <summary>The namespace the container runs in.</summary>
    public required string Namespace { get; init; }

    /// <summary>The pod the container belongs to.</summary>
    public required string Pod { get; init; }

    /// <summary>The container itself.</summary>
    public required string Container { get; init; }

    /// <summary>The workload the pod came from.</summary>
    public required WorkloadReference Workload { get; init; }

    /// <summary>CPU in use, when the metrics source reports it.</summary>
    public Cpu? Cpu { get; init; }

    /// <summary>Memory in use, when the metrics source reports it.</summary>
    public Memory? Memory { get; init; }
}
