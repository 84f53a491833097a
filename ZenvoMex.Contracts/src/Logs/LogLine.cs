namespace ZenvoMex.Contracts.Logs;

// Raised once per chunk the wire produces, not once per line: the view model splits.
public sealed record LogLine : PodLogEvent
{
    /// <summary>
    /// May span several lines until the view model splits it.
    /// </summary>
    public required string Text { get; init; }

    // When the container's runtime wrote the line, from `kubectl --timestamps`. Absent
    // when timestamps were not requested, or when the prefix did not parse.
    public DateTimeOffset? At { get; init; }
}
