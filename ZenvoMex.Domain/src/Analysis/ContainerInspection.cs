namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// Just enough of a container to diagnose why it is waiting or restarting.
/// </summary>
public sealed record ContainerInspection
{
    public required string Name { get; init; }
    public string? Image { get; init; }
    /// <summary>
    /// Whether the container declares a memory limit.
    /// </summary>
    public bool MemoryLimited { get; init; }
    public string? WaitingReason { get; init; }
    public string? WaitingMessage { get; init; }
    /// <summary>
    /// Null when the container has no previous run recorded.
    /// </summary>
    public ContainerEnd? LastEnd { get; init; }
    /// <summary>
    /// Zero for a container that has never restarted.
    /// </summary>
    public int Restarts { get; init; }
}
