namespace ZenvoMex.Application.Resources;

/// <summary>
/// A field that more than one manager claims.</summary>
public sealed record ResourceConflict
{
    /// <summary>
    /// The path of the field.</summary>
    public required string Field { get; init; }

    /// <summary>
    /// The manager that claims the field.</summary>
    public required string Manager { get; init; }
}
