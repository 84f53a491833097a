/*
 * Immutable capacity figures for one resource; object initializers must set Allocatable and
 * Requested.
 */
namespace ZenvoMex.Contracts.Metrics;

public sealed record ClusterCapacityView
{
    public required long Allocatable { get; init; }

    public required long Requested { get; init; }

    /// <summary>
    /// Not required, so leaving it unset gives null.
    /// </summary>
    public long? Used { get; init; }
}
