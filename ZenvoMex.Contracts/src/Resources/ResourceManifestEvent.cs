namespace ZenvoMex.Contracts.Resources;

/// <summary>What a watched manifest does: change or go.</summary>
public abstract record ResourceManifestEvent;

/// <summary>The resource changed in the cluster.</summary>
public sealed record ResourceManifestChanged : ResourceManifestEvent
{
    public required string Yaml { get; init; }

    public string? Version { get; init; }

    /// <summary>True when only the status moved, so the declared state is as it was.</summary>
    public bool OnlyStatus { get; init; }
}

/// <summary>The resource was deleted.</summary>
public sealed record ResourceManifestDeleted : ResourceManifestEvent;
