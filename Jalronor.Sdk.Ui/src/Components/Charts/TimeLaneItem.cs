using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Ui.Components.Charts;

/// <summary>One happening in a <see cref="TimeLane"/>: a moment, or a span when it has an <see cref="End"/> or is <see cref="Open"/>.</summary>
public sealed record TimeLaneItem
{
    /// <summary>What the lanes hand back when the item is chosen or activated.</summary>
    public required string Key { get; init; }

    public required string Label { get; init; }

    public required DateTimeOffset Start { get; init; }

    public DateTimeOffset? End { get; init; }

    /// <summary>Still going: the span reaches the window's end.</summary>
    public bool Open { get; init; }

    /// <summary>How many times it happened; more than one is told beside it.</summary>
    public int Count { get; init; } = 1;

    public StatusTone Tone { get; init; }
}
