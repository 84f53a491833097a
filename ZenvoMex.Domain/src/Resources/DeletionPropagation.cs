namespace ZenvoMex.Domain.Resources;

/// <summary>
/// How a deletion propagates to a resource's dependents.
/// </summary>
public enum DeletionPropagation
{
    /// <summary>
    /// Names match Kubernetes propagationPolicy values; Background, at zero, is the default.
    /// </summary>
    Background,
    Foreground,
    Orphan,
}
