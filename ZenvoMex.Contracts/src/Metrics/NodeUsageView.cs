/*
 * Immutable record for one node, pairing nullable measured CPU and memory usage with required
 * allocatable capacity, requested totals and pod counts, in millicores, bytes and pods.
 */
namespace ZenvoMex.Contracts.Metrics;

public sealed record NodeUsageView
{
    public required string Name { get; init; }

    public long? CpuMillicores { get; init; }

    public long? MemoryBytes { get; init; }

    public required long AllocatableCpuMillicores { get; init; }

    public required long AllocatableMemoryBytes { get; init; }

    public required int AllocatablePods { get; init; }

    public required int Pods { get; init; }

    public required long RequestedCpuMillicores { get; init; }

    public required long RequestedMemoryBytes { get; init; }
}
