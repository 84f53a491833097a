namespace ZenvoMex.Application.Logs;

/// <summary>Where a container stands in its lifecycle (`container-lifecycle.md` "Container States")</summary>
public enum ContainerPhase
{
    /// <summary>Not started yet - creating, unable to create or waiting</summary>
    Waiting,

    /// <summary>Its process is running</summary>
    Running,

    /// <summary>Its process has ended</summary>
    Terminated,
}

/// <summary>What one entry of a followed log is (`logs.md` "Functionality")</summary>
public enum PodLogEntryKind
{
    /// <summary>One line the container printed</summary>
    Line,

    /// <summary>The stream has ended</summary>
    Ended,

    /// <summary>The cluster did not allow the read</summary>
    Forbidden,

    /// <summary>The pod or the container is not there</summary>
    NotFound,

    /// <summary>The container has no process to read lines from - the entry's reason says why (`logs.md` "Attention")</summary>
    NotStarted,

    /// <summary>The read failed</summary>
    Failed,
}
