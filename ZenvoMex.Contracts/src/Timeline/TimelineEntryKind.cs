namespace ZenvoMex.Contracts.Timeline;

/// <summary>What a timeline entry records. The members mirror the domain's by name.</summary>
public enum TimelineEntryKind
{
    Event,
    RolloutStarted,
    RolloutCompleted,
    ContainerTerminated,
    ContainerRestarted,
    PodPending,
    PodCreated,
    PodDeleted,
    Scaled,
    NodeCondition,
    JobFinished,
}
