namespace ZenvoMex.Contracts.Resources;

/// <summary>
/// Why an apply was refused: one member per manifest and resource error code, and Other for any
/// code not listed.
/// </summary>
public enum ResourceApplyRefusalKind
{
    Syntax,
    SeveralDocuments,
    MissingField,
    MalformedName,
    OtherResource,

    /// <summary>The cluster serves no such kind.</summary>
    UnknownType,

    /// <summary>The resource changed since the version the edit was made against.</summary>
    Changed,

    AlreadyExists,
    Invalid,

    /// <summary>Another field manager owns a field the apply sets.</summary>
    Conflict,

    Forbidden,
    Other,
}
