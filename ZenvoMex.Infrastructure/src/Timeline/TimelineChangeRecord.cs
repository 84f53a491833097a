namespace ZenvoMex.Infrastructure.Timeline;

/// <summary>
/// Represents a change in the Kubernetes timeline containing timestamp and entry information.
/// </summary>
/// <param name="Since">Optional timestamp indicating when the change occurred. May be null if not specified.</param>
/// <param name="Entries">Collection of timeline entry records associated with this change. Each entry represents a specific timeline event with details like namespace, resource information, and cluster context.</param>
internal sealed record TimelineChangeRecord
{
    /// <summary>
    /// Gets or initializes the optional timestamp indicating when the change occurred.
    /// </summary>
    /// <returns>DateTimeOffset representing the exact time of the change, or null if not specified in the timeline entry.</returns>
    public DateTimeOffset? Since { get; init; }

    /// <summary>
    /// Gets or initializes the collection of timeline entry records associated with this change.
    /// </summary>
    /// <returns>Read-only list of TimelineEntryRecord objects, each representing a specific timeline event with details like namespace, resource information, and cluster context.</returns>
    public required IReadOnlyList<TimelineEntryRecord> Entries { get; init; }
}
