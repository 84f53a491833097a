using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Domain.Topology;

/// <summary>What an application consists of, by relationship.</summary>
public sealed record TopologyGraph
{
    /// <summary>The resources, with their health and pod counts.</summary>
    public required IReadOnlyList<TopologyNode> Nodes { get; init; }

    /// <summary>The relationships between them.</summary>
    public required IReadOnlyList<TopologyEdge> Edges { get; init; }

    /// <summary>How many resources the viewing limit left out.</summary>
    /// <remarks>
    ///     Zero when no limit applied. It is a count rather than the remainder itself: what a
    ///     surface needs is the number and the means to open the rest, and a count does not make
    ///     the domain decide in advance what "the rest" looks like on screen.
    /// </remarks>
    public int Left { get; init; }

    /// <summary>A topology with nothing in it.</summary>
    public static TopologyGraph Empty { get; } = new() { Nodes = [], Edges = [] };
}
