using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Topology;

namespace ZenvoMex.Application.Topology;

/// <summary>
/// The composed topology of a namespace, or of the neighbourhood around one
/// resource.
/// </summary>
public sealed record GetTopology : IQuery<TopologyView>
{
    /// <summary>The cluster to read.</summary>
    public required string Context { get; init; }

    /// <summary>The namespace to topologise.</summary>
    public string? Namespace { get; init; }

    /// <summary>What the topology includes beyond the workloads themselves.</summary>
    public TopologyOptions Options { get; init; } = new();

    /// <summary>
    /// The resource to centre the topology on. When present only its
    /// neighbourhood is returned.
    /// </summary>
    public TopologyResourceView? Focus { get; init; }

    /// <summary>How many relations from the focus the topology takes in.</summary>
    public int Depth { get; init; } = Domain.Topology.TopologyBuilder.DefaultDepth;

    /// <summary>Inspect anew rather than reuse the standing inspection.</summary>
    public bool Again { get; init; }
}
