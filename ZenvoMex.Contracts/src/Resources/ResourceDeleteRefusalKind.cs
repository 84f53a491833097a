namespace ZenvoMex.Contracts.Resources;

/// <summary>Why a delete was refused.</summary>
public enum ResourceDeleteRefusalKind
{
    Forbidden,
    UnknownKind,
    InvalidOptions,
}
