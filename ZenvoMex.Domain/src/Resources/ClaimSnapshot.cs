namespace ZenvoMex.Domain.Resources;

/// <summary>
/// A claim on a volume.
/// </summary>
public sealed record ClaimSnapshot : ResourceSnapshot
{
    /// <summary>
    /// Where the claim stands.
    /// </summary>
    public required string Phase { get; init; }
}
