namespace ZenvoMex.Contracts.Resources;

/// <summary>A field an apply would set that another field manager owns.</summary>
public sealed record ResourceFieldConflict
{
    public required string Field { get; init; }

    public required string Manager { get; init; }
}
