namespace ZenvoMex.Contracts.Clusters;

/// <summary>
/// What the window submits to add a context: its name, the cluster and user it names (existing
/// ones, or new ones drafted beside it), its namespace, and the file it goes into.
/// </summary>
public sealed record ContextDraft
{
    public required string Name { get; init; }

    /// <summary>The cluster's name, existing or the name of <see cref="NewCluster"/>.</summary>
    public required string Cluster { get; init; }

    /// <summary>The cluster to declare with the context, or null to use an existing one.</summary>
    public ClusterDraft? NewCluster { get; init; }

    /// <summary>The user's name, existing or new.</summary>
    public required string User { get; init; }

    /// <summary>The new user's token; null for an existing user.</summary>
    public string? Token { get; init; }

    /// <summary>The new user's client certificate; null for an existing user or a token.</summary>
    public ClientCertificateDraft? ClientCertificate { get; init; }

    public string? Namespace { get; init; }

    /// <summary>The kubeconfig file the context is written into.</summary>
    public required string File { get; init; }
}
