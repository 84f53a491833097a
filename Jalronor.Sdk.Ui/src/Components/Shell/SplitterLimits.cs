namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>The sizes a <see cref="Splitter"/> lets its area take, in pixels.</summary>
public sealed record SplitterLimits
{
    public required int Minimum { get; init; }

    /// <summary>The largest size; in a cramped area it may fall below <see cref="Minimum"/>, and the minimum wins.</summary>
    public required int Maximum { get; init; }

    /// <summary>The size Enter or a double click resets to.</summary>
    public required int Default { get; init; }

    /// <summary>The largest size the area takes: <see cref="Maximum"/>, raised to at least <see cref="Minimum"/>.</summary>
    public int Greatest => Math.Max(Minimum, Maximum);

    /// <summary><paramref name="size"/> kept between <see cref="Minimum"/> and <see cref="Greatest"/>.</summary>
    public int Clamp(int size) => Math.Clamp(size, Minimum, Greatest);
}
