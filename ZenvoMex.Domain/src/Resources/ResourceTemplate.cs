namespace ZenvoMex.Domain.Resources;


/// <summary>
/// The YAML a new resource is created from, with the place of its Name in it.
/// </summary>
public sealed record ResourceTemplate
{
    /// <summary>The whole YAML, with the Name at <see cref="NameStart"/>.</summary>
    public required string Yaml { get; init; }


    /// <summary>Where the Name starts in the YAML.</summary>
    public required int NameStart { get; init; }


    /// <summary>How long the Name is there.</summary>
    public required int NameLength { get; init; }


    /// <summary>Whether the template is whole.</summary>
    public required bool IsWhole { get; init; }
}
