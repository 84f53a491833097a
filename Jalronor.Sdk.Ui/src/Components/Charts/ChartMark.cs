using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Ui.Components.Charts;

/// <summary>A moment, or a span when it has an <see cref="End"/>, marked on the chart's time axis.</summary>
public sealed record ChartMark
{
    /// <summary>What the chart hands back when the mark is chosen.</summary>
    public required string Key { get; init; }

    public required string Label { get; init; }

    public required DateTimeOffset At { get; init; }

    /// <summary>Where a span ends; <see langword="null"/> for a single moment.</summary>
    public DateTimeOffset? End { get; init; }

    public StatusTone Tone { get; init; }
}
