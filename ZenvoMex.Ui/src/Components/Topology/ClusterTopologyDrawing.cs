using System.Collections.Frozen;
using Jalronor.Sdk.Ui.Components.Graphs;
using ZenvoMex.Contracts.Recommendations;
using ZenvoMex.Contracts.Topology;

namespace ZenvoMex.Ui.Components.Topology;

/// <summary>One drawn picture of the cluster, with the reading the rail shows beside it.</summary>
public sealed record ClusterTopologyDrawing
{
    /// <summary>
    /// The kinds the graph can mean, whether or not any of them has anything to show.
    /// </summary>
    public const int Kinds = 6;

    /// <summary>What of the cluster this arranging asked to be drawn.</summary>
    public required TopologyOptions Options { get; init; }

    /// <summary>How many kinds of thing the graph means at all under these options.</summary>
    public int KindsShown =>
        (Options.GroupPods ? 1 : 0)
        + (Options.ShowReplicaSets ? 1 : 0)
        + (Options.ShowConfiguration ? 1 : 0)
        + (Options.ShowNodes ? 1 : 0)
        + (Options.ShowServiceAccounts ? 1 : 0)
        + (Options.ShowNetworkPolicies ? 1 : 0);

    /// <summary>Which way the picture reads.</summary>
    public required GraphDirection Direction { get; init; }

    /// <summary>The full model the picture was drawn from.</summary>
    public TopologyView? Topology { get; init; }

    /// <summary>The picture itself: where everything sits, and every line between.</summary>
    public GraphDrawing? Graph { get; init; }

    public bool Gone { get; init; }

    /// <summary>The node whose neighbourhood is open, if any.</summary>
    public string? Selected { get; init; }

    /// <summary>The node the picture is focused on, if any.</summary>
    public string? Focused { get; init; }

    /// <summary>What could be done about what is there.</summary>
    public RecommendationsView? Recommendations { get; init; }

    /// <summary>Each node's detail, by the node's id.</summary>
    /// <remarks>Empty, not <c>null</c>, when there is none.</remarks>
    internal FrozenDictionary<string, TopologyNodeDetail> Details { get; init; } = FrozenDictionary<string, TopologyNodeDetail>.Empty;

    /// <summary>Every drawn node's name to the node it means, for the filter box's search.</summary>
    internal (string Label, string Node)[] Names { get; init; } = Array.Empty<(string, string)>();

    /// <summary>The query that produced this drawing.</summary>
    internal LayClusterTopology Of { get; init; } = null!;

    /// <summary>The ticket of the request that produced this drawing.</summary>
    internal long Ticket { get; init; }

    /// <summary>An empty drawing for these options and direction, before anything has been arranged.</summary>
    public static ClusterTopologyDrawing Before(TopologyOptions options, GraphDirection direction)
    {
        // Options must be present because KindsShown reads it on every access and would throw on
        // null.
        ArgumentNullException.ThrowIfNull(options);
        return new ClusterTopologyDrawing { Options = options, Direction = direction };
    }

    /// <summary>The detail of the node with this id, or <c>null</c> when there is none.</summary>
    public TopologyNodeDetail? DetailOf(string? id)
        => id is not null && Details.TryGetValue(id, out var detail) ? detail : null;

    /// <summary>The node whose name contains this, if any node's name does.</summary>
    public string? Find(string? text)
    {
        // Without this check an empty query would match the first label, because every string
        // contains the empty string.
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }

        // This is a linear scan over every drawn name, so its cost grows with the size of the
        // picture.
        foreach (var (label, node) in Names)
        {
            // The first name in array order that matches wins, so when several labels contain the
            // text, the order of Names decides which node is found; ordinal comparison keeps the
            // match independent of the current culture.
            if (label.Contains(text, StringComparison.OrdinalIgnoreCase))
            {
                return node;
            }
        }
        // No match, including when Names is empty, gives null rather than a default node.
        return null;
    }
}
