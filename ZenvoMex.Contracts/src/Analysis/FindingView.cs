namespace ZenvoMex.Contracts.Analysis;

/// <summary>
/// One finding of an analysis as it reads at the edge: the rule by its stable id, the resource it
/// is about, and what stands behind it.
/// </summary>
public sealed record FindingView
{
    /// <summary>The rule's id, which is also the key a suppression is stored under.</summary>
    public required string Rule { get; init; }

    public required FindingSeverity Severity { get; init; }

    public required FindingCategory Category { get; init; }

    /// <summary>Where the rule is documented, or null for a rule with no page.</summary>
    public string? Documentation { get; init; }

    public required string Kind { get; init; }

    public string? ApiVersion { get; init; }

    /// <summary>Null for a cluster-scoped resource.</summary>
    public string? Namespace { get; init; }

    public required string Name { get; init; }

    public string? Container { get; init; }

    public string? Part { get; init; }

    public string? Detail { get; init; }

    /// <summary>The rightsizing behind a "requests-above-usage" finding, when there is one.</summary>
    public Recommendations.RecommendationView? Recommendation { get; init; }

    /// <summary>The suppression that covers this finding, or null when it is not ignored.</summary>
    public FindingSuppressionView? Ignored { get; init; }

    /// <summary>The other resource the finding points at, when there is one.</summary>
    public string? Related { get; init; }

    public int? Count { get; init; }

    public int? Total { get; init; }

    /// <summary>When what the finding reports was last seen, when the rule knows.</summary>
    public DateTimeOffset? At { get; init; }
}
