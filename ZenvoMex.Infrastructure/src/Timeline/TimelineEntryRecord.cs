namespace ZenvoMex.Infrastructure.Timeline;

/// <summary>
/// Represents an entry in a Kubernetes timeline with metadata about the change event.
/// </summary>
/// <param name="Key">Unique identifier for the timeline entry.</param>
/// <param name="Start">Timestamp indicating when the change event started.</param>
/// <param name="End">Optional timestamp indicating when the change event ended. May be null if the event is ongoing.</param>
/// <param name="Kind">Type or category of the timeline event (e.g., creation, update, deletion).</param>
/// <param name="Severity">Severity level of the timeline event (e.g., info, warning, error).</param>
/// <param name="ResourceKind">The kind of Kubernetes resource that was changed (e.g., Pod, Deployment, Service).</param>
/// <param name="Namespace">The Kubernetes namespace where the resource resides. May be null for cluster-scoped resources.</param>
/// <param name="Name">The name of the Kubernetes resource that was changed.</param>
/// <param name="WorkloadKind">The kind of workload associated with the resource (e.g., Deployment, DaemonSet). May be null.</param>
/// <param name="WorkloadName">The name of the workload associated with the resource. May be null.</param>
/// <param name="Reason">The reason for the timeline event (e.g., scale up, health check failed).</param>
/// <param name="Message">Detailed message describing the timeline event.</param>
/// <param name="Count">Number of occurrences of this event type.</param>
internal sealed record TimelineEntryRecord
{
    /// <summary>
    /// Gets or initializes the unique identifier for the timeline entry.
    /// </summary>
    /// <returns>The unique string identifier for this timeline entry.</returns>
    public required string Key { get; init; }

    /// <summary>
    /// Gets or initializes the timestamp indicating when the change event started.
    /// </summary>
    /// <returns>The DateTimeOffset representing the start time of the event.</returns>
    public required DateTimeOffset Start { get; init; }

    /// <summary>
    /// Gets or initializes the optional timestamp indicating when the change event ended. May be null if the event is ongoing.
    /// </summary>
    /// <returns>The DateTimeOffset representing the end time of the event, or null if the event is ongoing.</returns>
    public DateTimeOffset? End { get; init; }

    /// <summary>
    /// Gets or initializes the type or category of the timeline event (e.g., creation, update, deletion).
    /// </summary>
    /// <returns>The kind string identifying the type of timeline event.</returns>
    public required string Kind { get; init; }

    /// <summary>
    /// Gets or initializes the severity level of the timeline event (e.g., info, warning, error).
    /// </summary>
    /// <returns>The severity string indicating the importance level of the event.</returns>
    public required string Severity { get; init; }

    /// <summary>
    /// Gets or initializes the kind of Kubernetes resource that was changed (e.g., Pod, Deployment, Service).
    /// </summary>
    /// <returns>The resource kind string identifying the type of Kubernetes resource.</returns>
    public required string ResourceKind { get; init; }

    /// <summary>
    /// Gets or initializes the namespace of the changed resource, or null if the change is not namespaced.
    /// </summary>
    /// <returns>The namespace string or null for cluster-scoped resources.</returns>
    public string? Namespace { get; init; }

    /// <summary>
    /// Gets or initializes the name of the Kubernetes resource that was changed.
    /// </summary>
    /// <returns>The name string of the affected Kubernetes resource.</returns>
    public required string Name { get; init; }

    /// <summary>
    /// Gets or initializes the kind of workload associated with the resource (e.g., Deployment, DaemonSet). May be null.
    /// </summary>
    /// <returns>The workload kind string or null if no specific workload type applies.</returns>
    public string? WorkloadKind { get; init; }

    /// <summary>
    /// Gets or initializes the name of the workload associated with the resource. May be null.
    /// </summary>
    /// <returns>The workload name string or null if no specific workload applies.</returns>
    public string? WorkloadName { get; init; }

    /// <summary>
    /// Gets or initializes the reason for the timeline event (e.g., scale up, health check failed).
    /// </summary>
    /// <returns>The reason string describing why this event was triggered.</returns>
    public required string Reason { get; init; }

    /// <summary>
    /// Gets or initializes the detailed message describing the timeline event.
    /// </summary>
    /// <returns>The detailed message string explaining the event circumstances.</returns>
    public required string Message { get; init; }

    /// <summary>
    /// Gets or initializes the number of occurrences of this event type.
    /// </summary>
    /// <returns>The count of how many times this specific event has occurred.</returns>
    public required int Count { get; init; }
}
