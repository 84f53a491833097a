namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>What a <see cref="Splitter"/> hands its script module; compared by value to skip unchanged updates.</summary>
internal sealed record SplitterOptions
{
    /// <summary>"horizontal" or "vertical".</summary>
    public required string Orientation { get; init; }

    /// <summary>"before" or "after": the side of the divider the area resizes on.</summary>
    public required string Side { get; init; }

    public required string Controls { get; init; }

    public required string Variable { get; init; }

    public required int Size { get; init; }

    public required int Minimum { get; init; }

    public required int Maximum { get; init; }
}
