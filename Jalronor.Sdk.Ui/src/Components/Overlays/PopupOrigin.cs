namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>What a <see cref="Popup"/> opens against: a point in the viewport or an element by its id.</summary>
public sealed record PopupOrigin
{
    public double X { get; init; }

    public double Y { get; init; }

    /// <summary>The id of the element the popup opens beside; null for a point.</summary>
    public string? AnchorId { get; init; }

    /// <summary>A point, such as where the pointer was, in CSS pixels.</summary>
    public static PopupOrigin At(double x, double y) => new() { X = x, Y = y };

    /// <summary>The element with the id <paramref name="anchorId"/>.</summary>
    public static PopupOrigin Beside(string? anchorId) => new() { AnchorId = anchorId };
}
