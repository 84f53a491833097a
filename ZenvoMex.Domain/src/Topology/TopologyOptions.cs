namespace ZenvoMex.Domain.Topology;

/// <summary>How far the derivation goes and how the graph is drawn.</summary>
/// <remarks>
///     <para>
///         <b>Pods grouped on by default.</b> A replicated workload is the normal case rather than
///         the exception, and drawn unmerged the controller becomes an edge to an arbitrary member
///         of its group rather than to the group—which is the one lie a topology cannot afford,
///         because it is exactly the question "which controller owns this pod" asked backwards.
///     </para>
///     <para>
///         What these flags choose is <b>disclosure</b>, and deliberately only that. The graph is
///         always derived in full and restricted afterwards by
///         <see cref="TopologyBuilder.Restrict" />: a graph built differently per view would be a
///         different claim in each of them, which is the same composition intake already refuses.
///         Defaults show what touches workloads and a profile. Nodes and service accounts are opt-in
///         because in a real cluster they dominate by an order of magnitude and render only as label
///         noise.
///     </para>
/// </remarks>
public sealed record TopologyOptions
{
    /// <summary>The default disclosure.</summary>
    public static TopologyOptions Default { get; } = new();

    /// <summary>Whether a controller's undivergent pods are one resource with a count.</summary>
    public bool GroupPods { get; init; } = true;

    /// <summary>Whether replicasets are kept as resources, or folded into their controllers.</summary>
    public bool ShowReplicaSets { get; init; }

    /// <summary>Whether the nodes pods were scheduled onto are shown.</summary>
    public bool ShowNodes { get; init; }

    /// <summary>Whether the identities pods run as are shown.</summary>
    public bool ShowServiceAccounts { get; init; }

    /// <summary>Whether policies and autoscalers appear at all.</summary>
    public bool ShowNetworkPolicies { get; init; }

    /// <summary>Whether configuration maps and secrets appear at all.</summary>
    public bool ShowConfiguration { get; init; } = true;
}
