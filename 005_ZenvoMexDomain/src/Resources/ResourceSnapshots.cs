namespace ZenvoMex.Domain.Resources;

/// <summary>Phase facts of a namespace.</summary>
public sealed record NamespaceSnapshot : ResourceSnapshot
{
    /// <summary>The namespace phase.</summary>
    public required string Phase { get; init; }
}

/// <summary>Readiness facts of a node.</summary>
public sealed record NodeSnapshot : ResourceSnapshot
{
    /// <summary>Whether the node reports ready.</summary>
    public bool Ready { get; init; }

    /// <summary>Whether the node refuses new pods.</summary>
    public bool Unschedulable { get; init; }
}

/// <summary>Summary facts of a network policy.</summary>
public sealed record NetworkPolicySnapshot : ResourceSnapshot
{
    /// <summary>Whether the policy restricts inbound traffic.</summary>
    public bool Ingress { get; init; }

    /// <summary>Whether the policy restricts outbound traffic.</summary>
    public bool Egress { get; init; }

    /// <summary>The number of rules.</summary>
    public required int Rules { get; init; }
}

/// <summary>Metadata facts of a resource.</summary>
public sealed record MetadataSnapshot : ResourceSnapshot;
