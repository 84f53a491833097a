using System.Globalization;

namespace Jalronor.Sdk.Ui.Components.Graphs;

/// <summary>
/// What a <see cref="GraphView"/> draws, laid out once: the nodes in layers along the <see cref="Direction"/> (each
/// edge's end a layer past its start, cycles broken where they close), ordered in their layer beside what leads to
/// them, and the edges as curves between the boxes.
/// </summary>
public sealed class GraphDrawing
{
    public const double NodeWidth = 180;
    public const double NodeHeight = 44;
    private const double LayerGap = 90;
    private const double NodeGap = 20;
    private const double Margin = 20;

    private Dictionary<string, PlacedNode> _places = new(StringComparer.Ordinal);

    private GraphDrawing()
    {
    }

    public GraphDirection Direction { get; private init; }

    /// <summary>Every node with its layer and the top left corner of its box.</summary>
    public IReadOnlyList<PlacedNode> Nodes { get; private init; } = [];

    /// <summary>Every edge whose two ends are drawn, with its curve.</summary>
    public IReadOnlyList<PlacedEdge> Edges { get; private init; } = [];

    public double Width { get; private init; }

    public double Height { get; private init; }

    public bool IsEmpty => Nodes.Count == 0;

    /// <summary>Where the node with the id <paramref name="id"/> is drawn, or <see langword="null"/>.</summary>
    public PlacedNode? PlaceOf(string? id) => id is not null && _places.TryGetValue(id, out var place) ? place : null;

    /// <summary>Lays <paramref name="nodes"/> and <paramref name="edges"/> out in <paramref name="direction"/>.</summary>
    public static GraphDrawing Of(IReadOnlyList<GraphNode> nodes, IReadOnlyList<GraphEdge> edges, GraphDirection direction)
    {
        ArgumentNullException.ThrowIfNull(nodes);
        ArgumentNullException.ThrowIfNull(edges);

        // 1. The nodes by id (the first of a repeated id), and the edges between two of them. \\
        var index = new Dictionary<string, int>(StringComparer.Ordinal);
        var drawn = new List<GraphNode>(nodes.Count);
        foreach (var node in nodes)
        {
            if (index.TryAdd(node.Id, drawn.Count))
            {
                drawn.Add(node);
            }
        }

        var kept = edges.Where(edge => index.ContainsKey(edge.From) && index.ContainsKey(edge.To)).ToList();
        var next = drawn.Select(_ => new List<int>()).ToArray();
        foreach (var edge in kept.Where(edge => edge.From != edge.To))
        {
            next[index[edge.From]].Add(index[edge.To]);
        }

        // 2. A depth-first walk in the nodes' order: an edge back to a node still being walked closes a cycle and
        // is left out of the layering; the walk's finishing order reversed orders the rest. \\
        var state = new int[drawn.Count];
        var finished = new List<int>(drawn.Count);
        var forward = drawn.Select(_ => new List<int>()).ToArray();
        for (var root = 0; root < drawn.Count; root++)
        {
            if (state[root] != 0)
            {
                continue;
            }

            var stack = new Stack<(int Node, int Edge)>();
            stack.Push((root, 0));
            state[root] = 1;
            while (stack.Count > 0)
            {
                var (at, edge) = stack.Pop();
                if (edge < next[at].Count)
                {
                    stack.Push((at, edge + 1));
                    var to = next[at][edge];
                    if (state[to] == 1)
                    {
                        continue;
                    }

                    forward[at].Add(to);
                    if (state[to] == 0)
                    {
                        state[to] = 1;
                        stack.Push((to, 0));
                    }
                }
                else
                {
                    state[at] = 2;
                    finished.Add(at);
                }
            }
        }

        // 3. Each node's layer is the longest way to it. \\
        var layer = new int[drawn.Count];
        for (var i = finished.Count - 1; i >= 0; i--)
        {
            foreach (var to in forward[finished[i]])
            {
                layer[to] = Math.Max(layer[to], layer[finished[i]] + 1);
            }
        }

        // 4. In its layer, a node sits at the mean place of what leads to it; the first layer keeps the given order. \\
        var before = drawn.Select(_ => new List<int>()).ToArray();
        for (var from = 0; from < drawn.Count; from++)
        {
            foreach (var to in forward[from])
            {
                before[to].Add(from);
            }
        }

        var layers = Enumerable.Range(0, drawn.Count == 0 ? 0 : layer.Max() + 1).Select(each => new List<int>()).ToArray();
        var place = new double[drawn.Count];
        for (var node = 0; node < drawn.Count; node++)
        {
            layers[layer[node]].Add(node);
        }

        foreach (var members in layers)
        {
            var order = members
                .Select((node, given) => (node, given, mean: before[node].Count == 0 ? double.MaxValue : before[node].Average(from => place[from])))
                .OrderBy(each => each.mean)
                .ThenBy(each => each.given)
                .Select(each => each.node)
                .ToList();
            members.Clear();
            members.AddRange(order);
            for (var i = 0; i < members.Count; i++)
            {
                place[members[i]] = i;
            }
        }

        // 5. The boxes: layers one after the other along the direction, each centred across it. \\
        var across = direction == GraphDirection.LeftToRight ? NodeHeight : NodeWidth;
        var along = direction == GraphDirection.LeftToRight ? NodeWidth : NodeHeight;
        var widest = layers.Select(members => members.Count).DefaultIfEmpty(0).Max();
        var breadth = widest * across + Math.Max(widest - 1, 0) * NodeGap;
        var placed = new PlacedNode[drawn.Count];
        for (var l = 0; l < layers.Length; l++)
        {
            var members = layers[l];
            var offset = (breadth - (members.Count * across + (members.Count - 1) * NodeGap)) / 2;
            for (var i = 0; i < members.Count; i++)
            {
                var down = Margin + l * (along + LayerGap);
                var side = Margin + offset + i * (across + NodeGap);
                placed[members[i]] = direction == GraphDirection.LeftToRight
                    ? new PlacedNode(drawn[members[i]], l, down, side)
                    : new PlacedNode(drawn[members[i]], l, side, down);
            }
        }

        var length = layers.Length * along + Math.Max(layers.Length - 1, 0) * LayerGap;
        var drawing = new GraphDrawing
        {
            Direction = direction,
            Nodes = placed,
            Edges = kept.Select(edge => EdgeOf(edge, placed[index[edge.From]], placed[index[edge.To]], direction)).ToArray(),
            Width = 2 * Margin + (direction == GraphDirection.LeftToRight ? length : breadth),
            Height = 2 * Margin + (direction == GraphDirection.LeftToRight ? breadth : length),
        };
        drawing._places = placed.ToDictionary(each => each.Node.Id, StringComparer.Ordinal);
        return drawing;
    }

    /// <summary>
    /// The curve of <paramref name="edge"/> from the far side of its start's box to the near side of its end's box; the
    /// bend is held short so an edge back against the direction loops close to its boxes.
    /// </summary>
    private static PlacedEdge EdgeOf(GraphEdge edge, PlacedNode from, PlacedNode to, GraphDirection direction)
    {
        (double X, double Y) start, end, bend;
        if (direction == GraphDirection.LeftToRight)
        {
            start = (from.X + NodeWidth, from.Y + NodeHeight / 2);
            end = (to.X, to.Y + NodeHeight / 2);
            bend = (Math.Clamp(Math.Abs(end.X - start.X) / 2, 40, 120), 0);
        }
        else
        {
            start = (from.X + NodeWidth / 2, from.Y + NodeHeight);
            end = (to.X + NodeWidth / 2, to.Y);
            bend = (0, Math.Clamp(Math.Abs(end.Y - start.Y) / 2, 30, 120));
        }

        var first = (X: start.X + bend.X, Y: start.Y + bend.Y);
        var second = (X: end.X - bend.X, Y: end.Y - bend.Y);
        // The label sits at the curve's middle: (P0 + 3 P1 + 3 P2 + P3) / 8.
        return new PlacedEdge(
            edge,
            $"M{Number(start.X)},{Number(start.Y)} C{Number(first.X)},{Number(first.Y)} {Number(second.X)},{Number(second.Y)} {Number(end.X)},{Number(end.Y)}",
            (start.X + 3 * first.X + 3 * second.X + end.X) / 8,
            (start.Y + 3 * first.Y + 3 * second.Y + end.Y) / 8);
    }

    internal static string Number(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>A node placed in its layer, by the top left corner of its box.</summary>
    public sealed record PlacedNode(GraphNode Node, int Layer, double X, double Y);

    /// <summary>An edge with its curve (an SVG path) and where its label sits.</summary>
    public sealed record PlacedEdge(GraphEdge Edge, string Path, double LabelX, double LabelY);
}
