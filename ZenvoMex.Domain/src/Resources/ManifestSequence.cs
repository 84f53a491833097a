namespace ZenvoMex.Domain.Resources;

/// <summary>
/// An ordered list of manifest nodes, in source order.
/// </summary>
public sealed record ManifestSequence : ManifestNode
{
    /// <summary>The items, in source order.</summary>
    public required IReadOnlyList<ManifestNode> Items { get; init; }
}
