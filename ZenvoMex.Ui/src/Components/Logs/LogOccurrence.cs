namespace ZenvoMex.Ui.Components.Logs;

/// <summary>
/// One place a search's expression was found in the log: the line, and the span of it
/// that matched.
/// </summary>
public sealed record LogOccurrence
{
    /// <summary>The line's number.</summary>
    public required long Line { get; init; }

    /// <summary>Where the match starts in the line.</summary>
    public required int Start { get; init; }

    /// <summary>How many letters the match covers.</summary>
    public required int Length { get; init; }
}
