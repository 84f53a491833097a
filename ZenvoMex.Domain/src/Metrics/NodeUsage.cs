namespace ZenvoMex.Domain.Metrics;

/// <summary>
/// How loaded a node is right now, together with what it can hold and what its pods have
/// reserved.
///
/// A node's usage is only known when the metrics source reports it, so CPU and memory in
/// use stay nullable; allocatable and requested amounts are always known.
/// </summary>
public sealed record NodeUsage
{
    /// <summary>The node's name, as the cluster knows it.</summary>
    public required string Name { get; init; }

    /// <summary>CPU in use, when the metrics source reports it.</summary>
    public Cpu? Cpu { get; init; }

    /// <summary>Memory in use, when the metrics source reports it.</summary>
    public Memory? Memory { get; init; }

    /// <summary>What a workload may ask for before this node has none left to give.</summary>
    public required Cpu AllocatableCpu { get; init; }

    /// <summary>What a workload may ask for before this node has none left to give.</summary>
    public required Memory AllocatableMemory { get; init; }

    /// <summary>The most pods the node will run — its kubelet's <c>--max-pods</c>.</summary>
    public required int AllocatablePods { get; init; }

    /// <summary>The pods scheduled onto it.</summary>
    public required int Pods { get; init; }

    /// <summary>
    /// What the pods here have asked for in CPU — their summed requests. Together with
    /// <see cref="Cpu"/> it separates reservation — what a workload would be refused
    /// against — from actual load, and either one alone would mislead.
    /// </summary>
    public required Cpu RequestedCpu { get; init; }

    /// <summary>
    /// What the pods here have asked for in memory — the counterpart of
    /// <see cref="RequestedCpu"/>.
    /// </summary>
    public required Memory RequestedMemory { get; init; }
}
