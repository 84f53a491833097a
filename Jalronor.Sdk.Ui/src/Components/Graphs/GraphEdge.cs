namespace Jalronor.Sdk.Ui.Components.Graphs;

/// <summary>One arrow of a graph, from the node with the id <see cref="From"/> to the one with the id <see cref="To"/>.</summary>
public sealed record GraphEdge
{
    public required string Id { get; init; }

    public required string From { get; init; }

    public required string To { get; init; }

    public string? Label { get; init; }

    public bool Dashed { get; init; }
}
