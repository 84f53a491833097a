namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>A note among the rows of a <see cref="Popup"/>, such as why there are none.</summary>
public sealed record PopupNote : PopupCell
{
    public required string Text { get; init; }
}
