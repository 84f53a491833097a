/*
 * Read-only summary of one resource for display: name, creation time, age and health must be set
 * when it is built, while namespace and every status field are optional and default to null, or
 * false for StatusPaused.
 */
namespace ZenvoMex.Contracts.Resources;

public sealed record ResourceSummaryView
{
    public required string Name { get; init; }
    public string? Namespace { get; init; }
    public required DateTimeOffset CreatedAt { get; init; }
    public required ResourceAgeView Age { get; init; }
    public required ResourceHealth Health { get; init; }
    public string? StatusText { get; init; }
    public int? StatusKeys { get; init; }
    public ResourceCountView? StatusCount { get; init; }
    public ResourcePolicyDirections? StatusDirections { get; init; }
    public bool StatusPaused { get; init; }
    public string? StatusReference { get; init; }
}
