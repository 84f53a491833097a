namespace ZenvoMex.Contracts.Timeline;

/// <summary>
/// One aggregated span of history.  Boundaries are not authorities; they are evidence
/// collapsed from the filter runtime.  Counts accompany samples whose boundaries would be
/// ambiguous to draw as spans.  An open span (<see cref="IsOpen"/> set) has no end: renderers
/// draw it extending to the relevant boundary.
/// </summary>
public sealed record TimelineEntryView
{
    /// <summary>
    /// Stable identity within one projection.  Lane rows and inspector selections compare
    /// against this value, never against array position.
    /// </summary>
    public required string Key { get; init; }

    /// <summary>Start of the span, or the sole time of a point sample.</summary>
    public required DateTimeOffset Start { get; init; }

    /// <summary>End of the span; absent while the span is open or the sample is a point.</summary>
    public DateTimeOffset? End { get; init; }

    /// <summary>True when the span has no observed end: still running, still active, as of now.</summary>
    public bool IsOpen { get; init; }

    /// <summary>The entity this entry belongs to.</summary>
    public required TimelineResourceView Resource { get; init; }

    /// <summary>The workload that owns the resource when the resource is a Job or Pod.</summary>
    public TimelineResourceView? Workload { get; init; }

    /// <summary>The container, when the entry belongs to one.</summary>
    public string? Container { get; init; }

    /// <summary>
    /// Record equality compares every member, Resource and Workload by value, so two entries
    /// sharing a Key can still differ; matching should go by Key. Only Coalesced entries put more
    /// than one observation into Count.
    /// </summary>
    public required TimelineEntryKind Kind { get; init; }
    public required TimelineSeverity Severity { get; init; }
    /// <summary>
    /// Required only at construction; the required modifier does not reject an empty or blank
    /// string.
    /// </summary>
    public required string Reason { get; init; }

    /// <summary>
    /// First observed event message for the aggregate.  Never authorizes cross-entry parsing:
    /// inspector repair output comes from the repair service or the live dashboard projection.
    /// </summary>
    public required string Message { get; init; }

    /// <summary>Observations collapsed into this entry.  One unless <see cref="TimelineEntryKind"/> is Coalesced.</summary>
    public required int Count { get; init; }
}
