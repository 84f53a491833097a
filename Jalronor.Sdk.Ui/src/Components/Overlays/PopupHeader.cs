namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>A heading over the rows of a <see cref="Popup"/>.</summary>
public sealed record PopupHeader : PopupCell
{
    public required string Text { get; init; }

    /// <summary>A smaller line drawn beside the text.</summary>
    public string? Hint { get; init; }
}
