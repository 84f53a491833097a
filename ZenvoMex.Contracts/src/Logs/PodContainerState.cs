namespace ZenvoMex.Contracts.Logs;

/// <summary>The state a container's status reports.</summary>
public enum PodContainerState
{
    Waiting,
    Running,
    Terminated,
}
