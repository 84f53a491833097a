namespace ZenvoMex.Contracts.Topology;

using ZenvoMex.Contracts.Resources;

/// <summary>Discovery options for a relationship view.</summary>
public sealed record TopologyOptions
{
    /// <summary>Whether Pods are grouped by owner where possible.</summary>
    public bool GroupPods { get; init; } = true;

    /// <summary>Whether ReplicaSets are shown separately from controllers.</summary>
    public bool ShowReplicaSets { get; init; }

    /// <summary>Whether Node placement is shown.</summary>
    public bool ShowNodes { get; init; }

    /// <summary>Whether ServiceAccounts are shown.</summary>
    public bool ShowServiceAccounts { get; init; }

    /// <summary>Whether effective NetworkPolicies are shown.</summary>
    public bool ShowNetworkPolicies { get; init; }

    /// <summary>Whether ConfigMap and Secret references are shown.</summary>
    public bool ShowConfiguration { get; init; } = true;
}

/// <summary>Identifies a Kubernetes object without exposing client-library types.</summary>
public sealed record TopologyResourceView
{
    /// <summary>Synthetic group kind for many owner-less Pods.</summary>
    public const string PodGroup = "PodGroup";

    /// <summary>Singular Kubernetes kind, or <see cref="PodGroup"/>.</summary>
    public required string Kind { get; init; }

    /// <summary>Namespace; empty for cluster resources.</summary>
    public string? Namespace { get; init; }

    /// <summary>Object or group name.</summary>
    public required string Name { get; init; }
}

/// <summary>One visible relationship-graph node.</summary>
public sealed record TopologyNodeView
{
    /// <summary>Kubernetes object identity.</summary>
    public required TopologyResourceView Resource { get; init; }

    /// <summary>Normalized health classification.</summary>
    public required ResourceHealth Health { get; init; }

    /// <summary>Additional member count for grouped nodes.</summary>
    public int? Pods { get; init; }

    /// <summary>Names included in a name-capped grouped node.</summary>
    public IReadOnlyList<string> PodNames { get; init; } = [];
}

/// <summary>Types that contribute to a relationship. The members mirror the domain's by name.</summary>
public enum TopologyRelation
{
    /// <summary>Ingress to Service.</summary>
    Routes,

    /// <summary>Service to Pod.</summary>
    Selects,

    /// <summary>Controller with what it owns.</summary>
    Owns,

    /// <summary>HorizontalPodAutoscaler to scale target.</summary>
    Scales,

    /// <summary>Pod to claim, ConfigMap or Secret.</summary>
    Mounts,

    /// <summary>Claim to its volume.</summary>
    Binds,

    /// <summary>Pod to ServiceAccount.</summary>
    RunsAs,

    /// <summary>Pod to Node.</summary>
    RunsOn,

    /// <summary>NetworkPolicy to what it isolates.</summary>
    Isolates,
}

/// <summary>A directed relationship rendered as one line.</summary>
public sealed record TopologyEdgeView
{
    /// <summary>Source resource.</summary>
    public required TopologyResourceView From { get; init; }

    /// <summary>Target resource.</summary>
    public required TopologyResourceView To { get; init; }

    /// <summary>Relationship category.</summary>
    public required TopologyRelation Relation { get; init; }

    /// <summary>Service port name or number.</summary>
    public string? Port { get; init; }

    /// <summary>Ready Pod count for a Selects edge.</summary>
    public int? Ready { get; init; }

    /// <summary>Total Pod count for a Selects edge.</summary>
    public int? Total { get; init; }
}

/// <summary>One complete view at a single instant.</summary>
public sealed record TopologyView
{
    /// <summary>Requested namespace, absent for the bounded cluster view.</summary>
    public string? Namespace { get; init; }

    /// <summary>UTC snapshot time.</summary>
    public required DateTimeOffset At { get; init; }

    /// <summary>Visible and grouped nodes.</summary>
    public required IReadOnlyList<TopologyNodeView> Nodes { get; init; }

    /// <summary>Directed edges between visible nodes.</summary>
    public required IReadOnlyList<TopologyEdgeView> Edges { get; init; }

    /// <summary>Generic resource budget left by the API server; zero means complete.</summary>
    public int Left { get; init; }
}
