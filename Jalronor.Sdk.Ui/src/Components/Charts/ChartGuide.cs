namespace Jalronor.Sdk.Ui.Components.Charts;

/// <summary>A level drawn across the chart, such as a request or a limit.</summary>
public sealed record ChartGuide
{
    public required string Name { get; init; }

    /// <summary>The level, in the chart's unit.</summary>
    public required double Value { get; init; }
}
