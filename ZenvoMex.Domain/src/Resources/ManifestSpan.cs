namespace ZenvoMex.Domain.Resources;

/// <summary>
/// A source range from a start position to an end position.
/// </summary>
public sealed record ManifestSpan
{
    /// <summary>The range start.</summary>
    public required ManifestPosition Start { get; init; }

    /// <summary>The range end.</summary>
    public required ManifestPosition End { get; init; }
}
