namespace ZenvoMex.Domain.Resources;

/// <summary>
/// What a manifest field is allowed to be: its type, and for an object the fields it has and
/// which of them it needs. Every shape the resources use is one of these, so the schema is
/// data the editor walks rather than code written per resource.
/// </summary>
/// <remarks>
/// A field that is not in <see cref="Properties"/> is most often a field the server version
/// being edited against does not have yet, so checking stops at objects and does not descend
/// into one that keeps unknown fields.
/// </remarks>
public sealed record ManifestSchema
{
    /// <summary>
    /// Whatever the document has here; the shape that keeps unknown fields.
    /// </summary>
    public static readonly ManifestSchema Any = new ManifestSchema { KeepsUnknownFields = true };

    /// <summary>The type a value here needs, or none for a shape with more than one.</summary>
    public ManifestValueType? Type { get; init; }

    /// <summary>For an object: each field the resource has and its shape.</summary>
    public IReadOnlyDictionary<string, ManifestSchema> Properties { get; init; } =
        new Dictionary<string, ManifestSchema>(StringComparer.Ordinal);

    /// <summary>For an object: the fields it cannot do without.</summary>
    public IReadOnlyList<string> Required { get; init; } = [];

    /// <summary>For a list: the shape of each item.</summary>
    public ManifestSchema? Items { get; init; }

    /// <summary>For a map that is not of named fields: the key is a free name, every value this shape.</summary>
    public ManifestSchema? Values { get; init; }

    /// <summary>True for an object of free shape, where unknown fields are not a problem.</summary>
    public bool KeepsUnknownFields { get; init; }

    /// <summary>For a scalar: its accepted values, when they are a fixed set.</summary>
    public IReadOnlyList<string> Allowed { get; init; } = [];

    /// <summary>What the field is for, in the kind of words a tooltip would use.</summary>
    public string? Description { get; init; }
}
