namespace ZenvoMex.Domain.Resources;

/// <summary>
/// The state of one container in a pod: why it is waiting if it is, and how
/// many times it has restarted.
/// </summary>
public readonly record struct ContainerState(
    string Name,
    string? WaitingReason,
    int RestartCount);
