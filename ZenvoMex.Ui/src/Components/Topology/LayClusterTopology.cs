using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Ui.Components.Graphs;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Recommendations;
using ZenvoMex.Contracts.Topology;

namespace ZenvoMex.Ui.Components.Topology;

/// <summary>Arranges one picture of the cluster, off the thread the page renders on.</summary>
/// <remarks>
/// Its result keeps every input, because the caller keys its cache on them and
/// must see the inputs it cached under to tell one entry from another.
/// </remarks>
internal sealed record LayClusterTopology : IQuery<ClusterTopologyDrawing>
{
    /// <summary>
    /// Every view may be null; a null is part of the key just like a value.
    /// </summary>
    public TopologyView? Topology { get; init; }

    public ClusterAnalysisView? Analysis { get; init; }

    public ResourceUsageView? Usage { get; init; }

    public RecommendationsView? Recommendations { get; init; }

    public required TopologyOptions Options { get; init; }

    public required GraphDirection Direction { get; init; }

    public TopologyResourceView? Focus { get; init; }

    public string? Selected { get; init; }

    /// <summary>
    /// Record equality compares every property, including this earlier drawing, so two queries that
    /// differ only in Previous are unequal cache keys.
    /// </summary>
    public ClusterTopologyDrawing? Previous { get; init; }
}
