namespace ZenvoMex.Domain.Resources;

/// <summary>
/// One node of a parsed manifest: a <see cref="ManifestMapping"/>, a <see cref="ManifestSequence"/>
/// or a <see cref="ManifestScalar"/>.
/// </summary>
public abstract record ManifestNode
{
    /// <summary>Where the node stands in the source; null when it was not read from one.</summary>
    public ManifestSpan? Span { get; init; }
}
