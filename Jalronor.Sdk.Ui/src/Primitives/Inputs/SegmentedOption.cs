namespace Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>One segment of a <see cref="SegmentedControl"/>.</summary>
public sealed record SegmentedOption
{
    /// <summary>What choosing the segment hands back.</summary>
    public required string Value { get; init; }

    public required string Label { get; init; }

    /// <summary>Whether the segment is shown but cannot be chosen.</summary>
    public bool Disabled { get; init; }
}
