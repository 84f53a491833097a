namespace ZenvoMex.Contracts.Metrics;

/// <summary>
/// Backend-neutral current resource usage for one cluster context.
/// </summary>
public sealed record ResourceUsageView
{
    public required UsageAvailabilityKind Availability { get; init; }

    /// <summary>
    /// Null when no usage was read; nothing here ties it to Availability.
    /// </summary>
    public DateTimeOffset? At { get; init; }

    /// <summary>
    /// Defaults to empty rather than null, so consumers can enumerate without checks; empty alone
    /// does not mean forbidden, see NodesForbidden.
    /// </summary>
    public IReadOnlyList<NodeUsageView> Nodes { get; init; } = Array.Empty<NodeUsageView>();

    /// <summary>
    /// True when the cluster rejected the node list itself, as distinct from "no nodes reported yet".
    /// </summary>
    public bool NodesForbidden { get; init; }

    public IReadOnlyList<PodUsageView> Pods { get; init; } = Array.Empty<PodUsageView>();

    public IReadOnlyList<ContainerUsageView> Containers { get; init; } = Array.Empty<ContainerUsageView>();
}
