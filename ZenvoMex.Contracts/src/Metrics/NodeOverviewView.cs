/*
 * Immutable record describing one node for an overview. Name, health, status, readiness and pod
 * counts must be set at construction, while usage amounts and the allocatable ratios may be left
 * null.
 */
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Contracts.Metrics;

public sealed record NodeOverviewView
{
    public required string Name { get; init; }

    public required ResourceHealth Health { get; init; }

    public required string Status { get; init; }

    public required bool Ready { get; init; }

    public long? CpuMillicores { get; init; }

    public long? MemoryBytes { get; init; }

    public double? CpuOfAllocatable { get; init; }

    public double? MemoryOfAllocatable { get; init; }

    public double? CpuRequestedOfAllocatable { get; init; }

    public double? MemoryRequestedOfAllocatable { get; init; }

    /// <summary>
    /// Both pod counts are non-nullable ints, so unlike the usage fields they always hold a value,
    /// zero included.
    /// </summary>
    public required int Pods { get; init; }

    public required int AllocatablePods { get; init; }
}
