namespace ZenvoMex.Domain.Resources;

/// <summary>
/// One field of a <see cref="ManifestMapping"/>: its name and its value.
/// </summary>
public sealed record ManifestField
{
    /// <summary>The field name.</summary>
    public required string Name { get; init; }

    /// <summary>The field value.</summary>
    public required ManifestNode Value { get; init; }

    /// <summary>Where the name stands in the source; null when it was not read from one.</summary>
    public ManifestSpan? NameSpan { get; init; }
}
