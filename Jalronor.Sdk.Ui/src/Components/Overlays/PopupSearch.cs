namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>The search box at the top of a <see cref="Popup"/>; its query is the popup's <see cref="Popup.Search"/>.</summary>
public sealed record PopupSearch : PopupCell
{
    public required string Placeholder { get; init; }
}
