namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>A rule between the rows of a <see cref="Popup"/>, with an optional text on it.</summary>
public sealed record PopupSeparator : PopupCell
{
    public string? Text { get; init; }
}
