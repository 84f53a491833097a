namespace ZenvoMex.Domain.Timeline;

/// <summary>How a timeline reads at a glance.</summary>
public enum TimelineSeverity
{
    /// <summary>Ordinary.</summary>
    Normal,
    /// <summary>Worth a look.</summary>
    Warning,
    /// <summary>Something failed.</summary>
    Error,
}

/// <summary>What kind of thing a timeline is telling the story of.</summary>
public enum TimelineEntryKind
{
    /// <summary>One recorded event.</summary>
    Event,
    /// <summary>A rollout was started.</summary>
    RolloutStarted,
    /// <summary>A rollout finished.</summary>
    RolloutCompleted,
    /// <summary>A container stopped.</summary>
    ContainerTerminated,
    /// <summary>A container was restarted by the kubelet.</summary>
    ContainerRestarted,
    /// <summary>A pod is waiting.</summary>
    PodPending,
    /// <summary>A pod was created.</summary>
    PodCreated,
    /// <summary>A pod was deleted.</summary>
    PodDeleted,
    /// <summary>A workload was scaled.</summary>
    Scaled,
    /// <summary>A node changed health.</summary>
    NodeCondition,
    /// <summary>A job ran to completion.</summary>
    JobFinished,
}
