namespace ZenvoMex.Domain.Resources;

/// <summary>
/// A position in a YAML source: one-based line and column, and zero-based character offset.
/// </summary>
public sealed record ManifestPosition
{
    /// <summary>One-based line number; 1 when there are no lines.</summary>
    public required int Line { get; init; }

    /// <summary>One-based column number; 1 when the line is unknown.</summary>
    public required int Column { get; init; }

    /// <summary>Zero-based character index in the source text; -1 when the parser did not supply one.</summary>
    public int Index { get; init; } = -1;
}
