namespace ZenvoMex.Contracts.Resources;

/// <summary>A generated starter manifest and the location of its editable metadata name.</summary>
public sealed record ManifestTemplate
{
    public required string Yaml { get; init; }
    /// <summary>
    /// Locate the metadata name inside Yaml, so the editor can select it.
    /// </summary>
    public required int NameStart { get; init; }
    public required int NameLength { get; init; }
}
