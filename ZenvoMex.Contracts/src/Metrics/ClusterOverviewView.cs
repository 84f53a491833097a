using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Contracts.Metrics;

public sealed record ClusterOverviewView
{
    public required UsageAvailabilityKind Availability { get; init; }

    /// <summary>
    /// Not required, so an object initializer that leaves it unset gets null: nothing was refused.
    /// </summary>
    public ResourceListRefusal? Refusal { get; init; }

    public bool NodesForbidden { get; init; }

    public required ClusterNodesView Nodes { get; init; }

    public required ClusterPodsView Pods { get; init; }

    public required ClusterCapacityView Cpu { get; init; }

    public required ClusterCapacityView Memory { get; init; }

    /// <summary>
    /// Defaults to an empty array rather than null, so consumers can enumerate it without a null
    /// check.
    /// </summary>
    public IReadOnlyList<NodeOverviewView> NodeList { get; init; } = Array.Empty<NodeOverviewView>();
}
