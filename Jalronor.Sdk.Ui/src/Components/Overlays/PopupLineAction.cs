namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>An icon button at the end of a popup row.</summary>
public sealed record PopupLineAction
{
    public required string Key { get; init; }

    /// <summary>The button's tooltip and accessible name.</summary>
    public required string Label { get; init; }

    public required string Icon { get; init; }
}
