namespace ZenvoMex.Application.Resources;

/// <summary>
/// A field that a manager changed.</summary>
public sealed record ResourceCause
{
    /// <summary>
    /// The path of the field.</summary>
    public required string Field { get; init; }

    /// <summary>
    /// The text that reads the manager.</summary>
    public required string Message { get; init; }
}
