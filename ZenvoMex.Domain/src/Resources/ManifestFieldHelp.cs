namespace ZenvoMex.Domain.Resources;

/// <summary>
/// What the schema of a manifest says about one field: the hover help of the editor.
/// </summary>
public sealed record ManifestFieldHelp
{
    /// <summary>The dotted path of the field, from the top of the document.</summary>
    public required string Path { get; init; }

    /// <summary>The type of its value, when the schema gives one.</summary>
    public ManifestValueType? Type { get; init; }

    /// <summary>Whether the mapping that holds it requires it.</summary>
    public bool Required { get; init; }

    /// <summary>The schema's description of it, when it has one.</summary>
    public string? Description { get; init; }
}
