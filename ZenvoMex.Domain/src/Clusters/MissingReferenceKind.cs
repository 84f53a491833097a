namespace ZenvoMex.Domain.Clusters;

/// <summary>
/// A cross-reference, inside a profile, to a cluster or user the snapshot does not
/// hold.
/// </summary>
public enum MissingReferenceKind
{
    /// <summary>A dangling cluster reference.</summary>
    Cluster,

    /// <summary>A dangling user reference.</summary>
    User,
}
