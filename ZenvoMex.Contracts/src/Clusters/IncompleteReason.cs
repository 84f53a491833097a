namespace ZenvoMex.Contracts.Clusters;

/// <summary>Why a context cannot be reached: the cluster or the user it names is not declared.</summary>
public sealed record IncompleteReason
{
    public required IncompleteReasonKind Kind { get; init; }

    /// <summary>The missing cluster's or user's name, as the context writes it.</summary>
    public required string Name { get; init; }
}

/// <summary>What a context names that its kubeconfig does not declare.</summary>
public enum IncompleteReasonKind
{
    Cluster,
    User,
}
