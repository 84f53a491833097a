namespace ZenvoMex.Contracts.Resources;

/// <summary>A kind of resource as the desktop offers it.</summary>
public sealed record ResourceKindView
{
    /// <summary>The kind's name, the key it is asked for by.</summary>
    public required string Name { get; init; }

    /// <summary>The label a custom kind is shown under; null for a built-in kind.</summary>
    public string? Label { get; init; }

    public required string Group { get; init; }

    public bool IsCustom { get; init; }

    public required ResourceCategory Category { get; init; }

    public required bool IsNamespaced { get; init; }

    public required string ApiVersion { get; init; }

    /// <summary>The kind as a manifest writes it.</summary>
    public required string ManifestKind { get; init; }

    public ResourceScaling Scaling { get; init; }

    public bool Restartable { get; init; }

    public bool Revisioned { get; init; }
}
