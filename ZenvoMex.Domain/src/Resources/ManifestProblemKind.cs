namespace ZenvoMex.Domain.Resources;

/// <summary>
/// What is wrong with one location in a manifest.
/// </summary>
public enum ManifestProblemKind
{
    /// <summary>The document does not parse as YAML.</summary>
    Syntax,

    /// <summary>A field the kind's schema does not define.</summary>
    UnknownField,

    /// <summary>A value of the wrong shape for its schema position.</summary>
    WrongType,

    /// <summary>A value that is not allowed at its position.</summary>
    NotAllowed,

    /// <summary>A required field absent.</summary>
    MissingField,
}
