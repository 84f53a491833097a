namespace ZenvoMex.Domain.Metrics;

/// <summary>
/// What a container asks for and what it may use. A missing limit is a real case, and
/// "no limit" is itself information, so all four values stay nullable all the way to the
/// screen.
/// </summary>
public sealed record ContainerResources
{
    /// <summary>What the scheduler reserves for the container.</summary>
    public Cpu? CpuRequest { get; init; }

    /// <summary>What the container may never exceed.</summary>
    public Cpu? CpuLimit { get; init; }

    /// <summary>What the scheduler reserves for the container.</summary>
    public Memory? MemoryRequest { get; init; }

    /// <summary>Past this, the kernel kills the container with OOMKilled.</summary>
    public Memory? MemoryLimit { get; init; }

    /// <summary>Nothing specified — a pod that declared no requests or limits.</summary>
    public static ContainerResources None { get; } = new();
}
