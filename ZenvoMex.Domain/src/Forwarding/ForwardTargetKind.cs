namespace ZenvoMex.Domain.Forwarding;

/// <summary>
/// What a forward points at inside the cluster.
/// </summary>
public enum ForwardTargetKind
{
    /// <summary>A pod.</summary>
    Pod,

    /// <summary>A service.</summary>
    Service,
}
