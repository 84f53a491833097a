namespace ZenvoMex.Domain.Resources;

/// <summary>
/// A container, and where it stands.
/// </summary>
public sealed record ContainerSnapshot
{
    /// <summary>
    /// The container's name.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Whether the container is reporting itself ready.
    /// </summary>
    public bool Ready { get; init; }

    /// <summary>
    /// Why the container sits waiting instead of running, or nothing when it is not waiting.
    /// </summary>
    public string? WaitingReason { get; init; }

    /// <summary>
    /// Why the container's last run ended, or nothing when it has not ended yet.
    /// </summary>
    public string? LastTerminationReason { get; init; }

    /// <summary>
    /// How many times the container has been restarted.
    /// </summary>
    public int RestartCount { get; init; }
}
