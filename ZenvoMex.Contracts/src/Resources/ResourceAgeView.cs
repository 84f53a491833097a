namespace ZenvoMex.Contracts.Resources;

/// <summary>A resource's age from its creation timestamp — rendered by the presentation module.</summary>
public sealed record ResourceAgeView
{
    /// <summary>
    /// A count in Unit; formatting is left to the presentation module.
    /// </summary>
    public required int Value { get; init; }
    public required AgeUnit Unit { get; init; }
}
