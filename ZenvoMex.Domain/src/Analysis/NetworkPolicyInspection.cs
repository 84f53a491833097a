namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// The input to the NetworkPolicy rules.
/// </summary>
public sealed record NetworkPolicyInspection
{
    /// <summary>
    /// Together with Name, this identifies the policy the findings report against.
    /// </summary>
    public required string Namespace { get; init; }

    public required string Name { get; init; }

    /// <summary>
    /// The pod selector. The empty selector — the Kubernetes default — selects every pod in the
    /// namespace.
    /// </summary>
    public LabelSelector PodSelector { get; init; } = LabelSelector.Everything;
}
