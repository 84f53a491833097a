namespace Jalronor.Sdk.Ui.Components.Charts;

/// <summary>One line of a line chart, with the key its legend entry toggles.</summary>
public sealed record ChartSeries
{
    /// <summary>What the legend hands back when the series is toggled.</summary>
    public required string Key { get; init; }

    /// <summary>The legend's word for the series.</summary>
    public required string Name { get; init; }

    /// <summary>The samples, in time order.</summary>
    public IReadOnlyList<ChartPoint> Points { get; init; } = [];

    /// <summary>Drawn as a dashed line.</summary>
    public bool Dashed { get; init; }

    /// <summary>Left out of the plot; its legend entry stays, to bring it back.</summary>
    public bool Hidden { get; init; }
}
