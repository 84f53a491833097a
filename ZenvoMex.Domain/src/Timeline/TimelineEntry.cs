using System.Globalization;
using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Domain.Timeline;

/// <summary>One thing that happened to something, as far as anything observed can say.</summary>
/// <remarks>
/// <para>Episodes (<see cref="IsInterval"/>) are open while they are still going: a Pending or a
/// node-trouble entry with no <see cref="End"/> is an episode we have seen no end to, and must be
/// drawn as such — starting the clock again on every watch would make a pod stuck for a week look
/// like one that just got stuck.</para>
/// </remarks>
public sealed record TimelineEntry
{
    /// <summary>What makes two observations of the same thing the same entry: re-recording is an
    /// overwrite, not a duplicate. Derived from what is known about the thing rather than a count,
    /// so it does not depend on the order of recording.</summary>
    public required string Key { get; init; }

    public required DateTimeOffset Start { get; init; }

    /// <summary>Null while the episode is open.</summary>
    public DateTimeOffset? End { get; init; }

    public required TimelineResource Resource { get; init; }

    /// <summary>The workload the resource belongs to, when there is one.</summary>
    public WorkloadReference? Workload { get; init; }

    public required TimelineEntryKind Kind { get; init; }
    public required TimelineSeverity Severity { get; init; }

    /// <summary>The stable machine reason, never localized text.</summary>
    public required string Reason { get; init; }

    public string Message { get; init; } = string.Empty;

    /// <summary>How many times the thing happened inside <see cref="Start"/>–<see cref="End"/> — the
    /// reported count for events, 1 for the rest.</summary>
    public int Count { get; init; } = 1;

    /// <summary>A measured span (<see cref="TimelineEntryKind.PodPending"/>,
    /// <see cref="TimelineEntryKind.NodeCondition"/>) rather than an instant.</summary>
    public bool IsInterval => Kind is TimelineEntryKind.PodPending or TimelineEntryKind.NodeCondition;

    /// <summary>An episode we have seen no end to.</summary>
    public bool IsOpen => IsInterval && End is null;

    /// <summary>Which container a termination or restart belongs to — carried in the key and read
    /// back from it. Null for other kinds.</summary>
    public string? Container => Kind is TimelineEntryKind.ContainerTerminated or TimelineEntryKind.ContainerRestarted
        && Key.Split('|') is { Length: 4 } parts
        && parts[3].Split('#')[0] is { Length: > 0 } name
            ? name
            : null;

    public static string KeyOf(
        TimelineEntryKind kind, TimelineResource resource, DateTimeOffset at, string? detail = null)
    {
        ArgumentNullException.ThrowIfNull(resource);
        // The start is stored as UTC ticks, so the same instant reported in different offsets
        // gives the same key. A null detail leaves an empty last part.
        return $"{kind}|{resource}|{at.UtcTicks.ToString(CultureInfo.InvariantCulture)}|{detail}";
    }

    /// <summary>The key of an <see cref="ObservedEvent"/>'s entry, built from the event's own
    /// <c>uid</c>.</summary>
    public static string KeyOfEvent(string uid)
    {
        ArgumentNullException.ThrowIfNull(uid);
        return "Event|" + uid;
    }

    /// <summary>The key of a rollout boundary: which revision this was of <em>which process</em>,
    /// since revision numbers are not unique across a fleet while uids are.</summary>
    public static string KeyOf(TimelineEntryKind kind, TimelineResource resource, string uid, string revision)
    {
        ArgumentNullException.ThrowIfNull(resource);
        ArgumentNullException.ThrowIfNull(revision);
        // The time is left out on purpose. A rollout re-derived from its ReplicaSet and one seen
        // live at another moment must still share a key.
        return $"{kind}|{resource}|{uid}|revision|{revision}";
    }
}
