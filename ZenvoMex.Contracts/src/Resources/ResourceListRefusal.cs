namespace ZenvoMex.Contracts.Resources;

/// <summary>Why a list of resources is absent: its kind and the message shown.</summary>
public sealed record ResourceListRefusal
{
    public required ResourceListRefusalKind Kind { get; init; }

    public required string Message { get; init; }
}

/// <summary>What kept a list from being read.</summary>
public enum ResourceListRefusalKind
{
    Forbidden,
    NotServed,
    Failed,
    Unavailable,
}
