namespace ZenvoMex.Contracts.Resources;

/// <summary>One resource a workload owns — enough for a list row and a detail link.</summary>
/// <param name="Namespace">Null for cluster-scoped resources (e.g. nodes).</param>
public sealed record NamedResource
{
    public string? Namespace { get; init; }
    /// <summary>
    /// Required, unlike Namespace, so every row has a name to show.
    /// </summary>
    public required string Name { get; init; }
}
