namespace Jalronor.Sdk.Ui.Components.Charts;

/// <summary>One row of the <see cref="TimeLanes"/>: what happened to one thing over time.</summary>
public sealed record TimeLane
{
    public required string Key { get; init; }

    /// <summary>The thing's name, at the head of the row.</summary>
    public required string Label { get; init; }

    /// <summary>A smaller word under the label, such as its kind.</summary>
    public string? Caption { get; init; }

    public IReadOnlyList<TimeLaneItem> Items { get; init; } = [];
}
