namespace ZenvoMex.Domain.Resources;

/// <summary>
/// A manifest scalar: a string, a number, a boolean, or an empty value.
/// </summary>
public sealed record ManifestScalar : ManifestNode
{
    /// <summary>The scalar text. Null and empty plain scalars keep their empty text.</summary>
    public required string Text { get; init; }

    /// <summary>True when the text is a plain YAML scalar rather than quoted or block.</summary>
    public required bool IsPlain { get; init; }

    /// <summary>The resolved YAML tag, such as !!str, !!int, or !!bool; null when unresolved.</summary>
    public string? Tag { get; init; }

    /// <summary>True when the scalar is an empty value.</summary>
    public bool IsNull => Tag == "tag:yaml.org,2002:null" || Tag is null && IsPlain && Text is "" or "~" or "null" or "Null" or "NULL";
}
