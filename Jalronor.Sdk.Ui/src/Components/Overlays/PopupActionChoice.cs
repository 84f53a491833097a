namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>An action chosen on a popup row: the row's key and the action's key.</summary>
public sealed record PopupActionChoice
{
    public required string Line { get; init; }

    public required string Action { get; init; }
}
