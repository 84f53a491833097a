namespace ZenvoMex.Contracts.Resources;

/// <summary>What is wrong at a place in a manifest. The members mirror the domain's by name.</summary>
public enum ManifestProblemKind
{
    Syntax,
    UnknownField,
    WrongType,
    NotAllowed,
    MissingField,
}

/// <summary>How a manifest problem reads. The members mirror the domain's by name.</summary>
public enum ManifestProblemSeverity
{
    Error,
    Warning,
}
