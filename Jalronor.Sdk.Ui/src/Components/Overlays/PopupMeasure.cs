namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>What the popup's script module measured: the panel, the viewport and the anchor, in CSS pixels.</summary>
internal sealed class PopupMeasure
{
    public double Width { get; init; }

    public double Height { get; init; }

    public double ViewportWidth { get; init; }

    public double ViewportHeight { get; init; }

    /// <summary>The room kept between the panel and the viewport's edges.</summary>
    public double Margin { get; init; }

    /// <summary>How far a submenu's rows sit from its panel's edge, so its first row lines up with its parent's.</summary>
    public double Edge { get; init; }

    /// <summary>The anchor's box, or null when the popup opens at a point or the anchor was not found.</summary>
    public PopupAnchor? Anchor { get; init; }
}

/// <summary>The box of the element a popup opens against.</summary>
internal sealed class PopupAnchor
{
    public double Left { get; init; }

    public double Top { get; init; }

    public double Right { get; init; }

    public double Bottom { get; init; }
}
