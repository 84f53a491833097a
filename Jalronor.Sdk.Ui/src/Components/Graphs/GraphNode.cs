using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Ui.Components.Graphs;

/// <summary>One box of a graph.</summary>
public sealed record GraphNode
{
    /// <summary>What edges and the view's events name the node by.</summary>
    public required string Id { get; init; }

    public required string Label { get; init; }

    /// <summary>A smaller word under the label.</summary>
    public string? Caption { get; init; }

    /// <summary>A count shown at the box's corner; none when <see langword="null"/>.</summary>
    public int? Badge { get; init; }

    public StatusTone Tone { get; init; }
}
