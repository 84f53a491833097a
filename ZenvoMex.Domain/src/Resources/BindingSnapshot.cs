namespace ZenvoMex.Domain.Resources;

/// <summary>
/// A role bound to a number of subjects.
/// </summary>
public sealed record BindingSnapshot : ResourceSnapshot
{
    /// <summary>
    /// What the binding bestows.
    /// </summary>
    public required string Role { get; init; }

    /// <summary>
    /// How many subjects the binding reaches.
    /// </summary>
    public required int Subjects { get; init; }
}
