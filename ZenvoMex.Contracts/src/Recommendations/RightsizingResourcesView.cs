/*
 * Immutable suggested resource values; each is optional and stays null unless an initializer sets
 * it.
 */
namespace ZenvoMex.Contracts.Recommendations;

public sealed record RightsizingResourcesView
{
    public long? CpuRequestMillicores { get; init; }

    public long? MemoryRequestBytes { get; init; }

    public long? MemoryLimitBytes { get; init; }
}
