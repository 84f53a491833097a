namespace ZenvoMex.Contracts.Resources;

/// <summary>Which resource: its API version, kind, namespace and name.</summary>
public sealed record ResourceIdentity
{
    public required string ApiVersion { get; init; }

    public required string Kind { get; init; }

    /// <summary>Null for a cluster-scoped resource.</summary>
    public string? Namespace { get; init; }

    public required string Name { get; init; }
}
