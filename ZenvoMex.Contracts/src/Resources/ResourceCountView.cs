/*
 * Count value with its unit and optional lower and upper bounds.
 */
namespace ZenvoMex.Contracts.Resources;

public sealed record ResourceCountView
{
    public required ResourceCountUnit Unit { get; init; }
    public required int Value { get; init; }
    public int? Least { get; init; }
    public int? Most { get; init; }
}
