namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>A text at the bottom of a <see cref="Popup"/>.</summary>
public sealed record PopupFooter : PopupCell
{
    public required string Text { get; init; }
}
