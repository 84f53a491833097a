namespace ZenvoMex.Contracts.Timeline;

/// <summary>
/// The figure's projection: a window of a retained history recording, reduced to the entries
/// a figure draws.  A value returned by the runtime never carries appender or reference
/// identity.
/// </summary>
public sealed record TimelineView
{
    /// <summary>
    /// Entries the figure draws, in no promised order: each entry carries its own span, so the
    /// renderer is free to sort or group however it lays out.  Open spans extend to the
    /// document boundary; the renderer knows that boundary, not this projection.
    /// </summary>
    public required IReadOnlyList<TimelineEntryView> Entries { get; init; }

    /// <summary>
    /// The earliest instant the window reads, or absent when the window has no stated limit
    /// (the whole recording since boot).  Spans may begin earlier than this: a span still open
    /// at the window's start is clipped for drawing rather than omitted, and
    /// <see cref="TimelineEntryView.Start"/> keeps its true value.
    /// </summary>
    public DateTimeOffset? Since { get; init; }
}
