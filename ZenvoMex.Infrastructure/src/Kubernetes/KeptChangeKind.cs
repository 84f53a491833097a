namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>What one <see cref="KeptChange{TItem}"/> tells of a kept kind.</summary>
internal enum KeptChangeKind
{
    /// <summary>The whole kind, listed afresh.</summary>
    Listed,

    /// <summary>One item added or changed.</summary>
    Changed,

    /// <summary>One item deleted.</summary>
    Gone,

    /// <summary>The kind is no longer kept; the status says why.</summary>
    LetGo,
}
