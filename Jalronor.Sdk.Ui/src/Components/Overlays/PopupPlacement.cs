namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>Where a transient panel may be set down.</summary>
internal static class PopupPlacement
{
    /// <summary>Where <paramref name="measure" /> lands, as its top-left corner in CSS pixels.</summary>
    /// <remarks>
    ///     <para>Clear below the anchor, and above it when there is not the room below.  One flip of the
    ///     column, no more; what still overruns is pushed back inside the viewport.</para>
    /// </remarks>
    public static (double Left, double Top) Fit(PopupMeasure measure, PopupOrigin by)
    {
        // With no anchor id the origin is a point, so its four edges coincide; an anchor id whose
        // box was not measured falls back to the margin corner.
        var (left, top, right, bottom) = by.AnchorId is null
            ? (X: by.X, Y: by.Y, Right: by.X, Bottom: by.Y)
            : measure.Anchor is null
                ? (X: measure.Margin, Y: measure.Margin, Right: measure.Margin, Bottom: measure.Margin)
                : (X: measure.Anchor.Left, Y: measure.Anchor.Top, Right: measure.Anchor.Right,
                    Bottom: measure.Anchor.Bottom);

        // The vertical axis passes bottom as the start and top as the flip, so the panel opens
        // below and flips above.
        return (Side(left, right, measure.Width, measure.ViewportWidth, measure.Margin),
            Side(bottom, top, measure.Height, measure.ViewportHeight, measure.Margin));
    }

    /// <summary>Where a panel sits beside its anchor, above it for want of room below.</summary>
    public static (double Left, double Top) Beside(PopupMeasure measure)
    {
        if (measure.Anchor is not { } box)
            return (measure.Margin, measure.Margin);

        return (
            Side(box.Right, box.Left, measure.Width, measure.ViewportWidth, measure.Margin),
            Side(box.Top - measure.Edge, box.Bottom + measure.Edge, measure.Height,
                measure.ViewportHeight, measure.Margin));
    }

    private static double Side(
        double start, double flipped, double size,
        double viewport, double margin)
    {
        // The flipped position ends the panel at the flip edge: a flip edge of 300 and a height of
        // 120 give 180.
        var away = flipped - size;
        // Stay at the start if it fits before the far margin, or if flipping would cross the near
        // margin; flip only once, never back.
        var at = start + size <= viewport - margin || away < margin ? start : away;

        // The clamp wins over the flip: when the panel is bigger than the viewport less both
        // margins, the lower bound keeps it at the margin.
        return Math.Max(margin, Math.Min(at, viewport - margin - size));
    }
}
