namespace ZenvoMex.Contracts.Logs;

// A container the pod declares — init or ordinary — shown in the picker before streaming
// begins. `Restarts` comes from the same pod status the table's Restarts cell reads.
public sealed record PodContainerView
{
    public required string Name { get; init; }

    // True for init containers. They run to completion before any ordinary container
    // starts, so the state values they can hold differ from what this view shows for:
    // Kubernetes marks every ordinary container `Terminated` once the pod has finished.
    public bool IsInit { get; init; }

    public required PodContainerState State { get; init; }
    /// <summary>
    /// An int here, while WorkloadMetricsView and ContainerMetricsView count restarts as long.
    /// </summary>
    public int Restarts { get; init; }

    // The run that ended, present only when this container has restarted. Absent for a
    // container on its first run, so the picker never offers `-p` there.
    public PreviousContainerView? Previous { get; init; }

    /// <summary>
    /// Derived from Previous, so it cannot disagree with it and there is no separate flag to keep
    /// in step.
    /// </summary>
    public bool HasPrevious => Previous is not null;
}
