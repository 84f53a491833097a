namespace ZenvoMex.Contracts.Resources;

/// <summary>One resource's manifest and the version it was read at, or why it could not be read.</summary>
public sealed record ResourceManifest
{
    public string? Yaml { get; init; }

    public string? Version { get; init; }

    public ResourceManifestRefusal? Refusal { get; init; }
}
