namespace ZenvoMex.Domain.Resources;

/// <summary>
/// One document of a manifest stream, read on its own (see <see cref="ManifestReading.Each"/>).
/// </summary>
public sealed record ManifestDocumentReading
{
    /// <summary>Its 1-based number among the non-empty documents.</summary>
    public required int Number { get; init; }

    /// <summary>Where the document starts.</summary>
    public required ManifestPosition Start { get; init; }

    /// <summary>The kind its header declares, when it declares one.</summary>
    public string? Kind { get; init; }

    /// <summary>The name its metadata declares, when it declares one.</summary>
    public string? Name { get; init; }

    /// <summary>The document read, or why it cannot be.</summary>
    public required ManifestReading Reading { get; init; }
}
