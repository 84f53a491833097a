using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// Streams the settled manifest of one object.
/// </summary>
public sealed record WatchResourceManifest : IStreamQuery<ResourceManifestEvent>
{
    /// <summary>The cluster view id the object belongs to.</summary>
    public required string Context { get; init; }

    /// <summary>The object family.</summary>
    public required string Kind { get; init; }

    /// <summary>The namespace; empty for cluster-scoped families.</summary>
    public string? Namespace { get; init; }

    /// <summary>The object name.</summary>
    public required string Name { get; init; }

    /// <summary>The object's YAML.</summary>
    public required string Yaml { get; init; }

    /// <summary>The resource version.</summary>
    public string? Version { get; init; }
}
