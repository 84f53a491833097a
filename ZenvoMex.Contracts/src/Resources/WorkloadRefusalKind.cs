namespace ZenvoMex.Contracts.Resources;

/// <summary>The guard code of a refused workload action.</summary>
public enum WorkloadRefusalKind
{
    NotFound,
    Forbidden,
    Rejected,
    Failed,
    Invalid,
    Unsupported,
    KindNotScaled,
    ReplicasOutOfRange,
    OutOfRange,

    /// <summary>The revision to roll back to is no longer kept.</summary>
    Missing,

    /// <summary>The revision to roll back to is the one running.</summary>
    IsCurrent,
}
