namespace Jalronor.Sdk.Ui.Components.Charts;

/// <summary>One sample of a series: when it was taken, and its value.</summary>
public readonly record struct ChartPoint
{
    public required DateTimeOffset At { get; init; }

    /// <summary>The value, in the unit the chart's <see cref="ChartValueFormat"/> names.</summary>
    public required double Value { get; init; }
}
