/*
 * Renders a TimeLanesLayout as one SVG in which shares of the window become x positions on a fixed
 * track beside a label column. BuildRenderTree draws the tick ruler, the now line when there is
 * one, and one keyed group per lane, then hands each placed piece to Item inside its own render
 * region. Item draws a bar or a dot and wires the pointer and key events. Selection is not stored
 * here, so the highlight only moves once the parent passes the new key back as Selected.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using static Jalronor.Sdk.Ui.Components.Charts.LineChartDrawing;

namespace Jalronor.Sdk.Ui.Components.Charts;

/// <summary>
/// Draws a <see cref="TimeLanesLayout"/> in SVG: one row per lane, its items as dots and bars across the window. An
/// item is chosen with a click and activated with a double click or Enter. A layout with nothing in the window shows
/// <see cref="Empty"/> instead.
/// </summary>
public sealed class TimeLanes : ComponentBase
{
    /// <summary>
    /// All four sizes are in viewBox units: the label column, the track after it, the band above
    /// the rows that holds the tick labels, and the height of each lane.
    /// </summary>
    private const double Head = 200;
    private const double Track = 780;
    private const double Ruler = 22;
    private const double Row = 28;

    [Parameter, EditorRequired]
    public required TimeLanesLayout Layout { get; set; }

    /// <summary>What screen readers call the lanes.</summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>The key of the chosen item.</summary>
    [Parameter]
    public string? Selected { get; set; }

    [Parameter]
    public EventCallback<string> SelectedChanged { get; set; }

    /// <summary>An item was activated, with its key.</summary>
    [Parameter]
    public EventCallback<string> OnActivate { get; set; }

    [Parameter]
    public RenderFragment? Empty { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "time-lanes");
        // Both a null layout and one with no lanes end here; the empty div and the outer div are
        // both closed before returning so the tree stays balanced.
        if (Layout is not { IsEmpty: false } layout)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "time-lanes-empty");
            builder.AddContent(4, Empty);
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // The label column, the track and 10 spare units: 200 + 780 + 10 = 990.
        var width = Head + Track + 10;
        builder.OpenElement(5, "svg");
        builder.AddAttribute(6, "class", "time-lanes-plot");
        // The height grows with the lanes, so three lanes give 22 + 3 × 28 = 106.
        builder.AddAttribute(7, "viewBox", $"0 0 {Number(width)} {Number(Ruler + layout.Lanes.Count * Row)}");
        builder.AddAttribute(8, "role", "group");
        builder.AddAttribute(9, "aria-label", Label);
        builder.AddAttribute(10, "style", "width: 100%; font-size: 11px");

        // Each tick's place is a share of the window. Its grid line starts 4 units above the ruler
        // band's bottom and runs through every row, and its label sits at y 12 inside the band.
        foreach (var (place, text) in layout.Ticks)
        {
            var x = XOf(place);
            builder.OpenElement(11, "line");
            builder.AddAttribute(12, "x1", Number(x));
            builder.AddAttribute(13, "x2", Number(x));
            builder.AddAttribute(14, "y1", Number(Ruler - 4));
            builder.AddAttribute(15, "y2", Number(Ruler + layout.Lanes.Count * Row));
            builder.AddAttribute(16, "style", "stroke: var(--chart-grid, #8884)");
            builder.CloseElement();
            builder.OpenElement(17, "text");
            builder.AddAttribute(18, "x", Number(x));
            builder.AddAttribute(19, "y", "12");
            builder.AddAttribute(20, "text-anchor", "middle");
            builder.AddAttribute(21, "style", "fill: currentColor");
            builder.AddContent(22, text);
            builder.CloseElement();
        }

        // Now is null when it is not given or falls outside the window, so the line is drawn only
        // inside the window.
        if (layout.Now is { } now)
        {
            builder.OpenElement(23, "line");
            builder.AddAttribute(24, "class", "time-lanes-now");
            builder.AddAttribute(25, "x1", Number(XOf(now)));
            builder.AddAttribute(26, "x2", Number(XOf(now)));
            builder.AddAttribute(27, "y1", Number(Ruler - 4));
            builder.AddAttribute(28, "y2", Number(Ruler + layout.Lanes.Count * Row));
            builder.AddAttribute(29, "style", "stroke: var(--chart-now, #3574f0); stroke-width: 1.5");
            builder.CloseElement();
        }

        for (var row = 0; row < layout.Lanes.Count; row++)
        {
            var lane = layout.Lanes[row];
            // The row's vertical centre: row 0 sits at 22 + 0 + 14 = 36, and row 1 at 64.
            var middle = Ruler + row * Row + Row / 2;
            builder.OpenElement(30, "g");
            // Keying by the lane key lets the diff match a lane's group to its earlier render by
            // key rather than by position when lanes are added, removed or reordered.
            builder.SetKey(lane.Of.Key);
            builder.AddAttribute(31, "class", "time-lanes-lane");
            builder.AddAttribute(32, "data-lane", lane.Of.Key);
            builder.OpenElement(33, "text");
            builder.AddAttribute(34, "x", "4");
            // Without a caption the label drops to middle + 4 so it sits centred. With a caption
            // it rises to middle − 2, and the caption goes below at middle + 10.
            builder.AddAttribute(35, "y", Number(middle - (lane.Of.Caption is null ? -4 : 2)));
            builder.AddAttribute(36, "style", "fill: currentColor");
            // The title holds the full label as a tooltip, since the shown text may be cut to 30
            // characters.
            builder.OpenElement(37, "title");
            builder.AddContent(38, lane.Of.Label);
            builder.CloseElement();
            builder.AddContent(39, Cut(lane.Of.Label));
            builder.CloseElement();
            if (lane.Of.Caption is { } caption)
            {
                builder.OpenElement(40, "text");
                builder.AddAttribute(41, "x", "4");
                builder.AddAttribute(42, "y", Number(middle + 10));
                builder.AddAttribute(43, "style", "fill: currentColor; opacity: 0.6; font-size: 9px");
                builder.AddContent(44, Cut(caption));
                builder.CloseElement();
            }

            builder.OpenElement(45, "line");
            builder.AddAttribute(46, "x1", Number(Head));
            builder.AddAttribute(47, "x2", Number(Head + Track));
            builder.AddAttribute(48, "y1", Number(middle));
            builder.AddAttribute(49, "y2", Number(middle));
            builder.AddAttribute(50, "style", "stroke: var(--chart-grid, #8884)");
            builder.CloseElement();
            foreach (var piece in lane.Pieces)
            {
                // The region gives Item its own sequence numbers, so its 0 to 28 cannot collide
                // with this method's numbers.
                builder.OpenRegion(51);
                Item(builder, piece, middle);
                builder.CloseRegion();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void Item(RenderTreeBuilder builder, TimeLanesLayout.Piece piece, double middle)
    {
        var item = piece.Item;
        var key = item.Key;
        var colour = ChartScales.ColourOf(item.Tone);
        // The keys are compared as plain strings, and when Selected is null no item is chosen.
        var chosen = key == Selected;
        var x = XOf(piece.Start);
        // A count above one is told in the accessible name and the tooltip: a label Deploy with
        // Count 3 reads "Deploy ×3", with the number written in the current culture.
        var said = item.Count > 1 ? $"{item.Label} ×{item.Count.ToString(CultureInfo.CurrentCulture)}" : item.Label;
        var outline = chosen ? "; stroke: currentColor; stroke-width: 2" : "";

        builder.OpenElement(0, "g");
        builder.SetKey(key);
        builder.AddAttribute(1, "class", chosen ? "time-lanes-item time-lanes-item-selected" : "time-lanes-item");
        builder.AddAttribute(2, "data-item", key);
        builder.AddAttribute(3, "role", "button");
        builder.AddAttribute(4, "tabindex", "0");
        builder.AddAttribute(5, "aria-pressed", chosen ? "true" : "false");
        builder.AddAttribute(6, "aria-label", said);
        // Click and Space select, double click and Enter activate, and any other key does nothing.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectedChanged.InvokeAsync(key)));
        builder.AddAttribute(8, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnActivate.InvokeAsync(key)));
        builder.AddAttribute(9, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, pressed => pressed.Key switch
        {
            "Enter" => OnActivate.InvokeAsync(key),
            " " => SelectedChanged.InvokeAsync(key),
            _ => Task.CompletedTask,
        }));
        builder.OpenElement(10, "title");
        builder.AddContent(11, said);
        builder.CloseElement();
        // Any span gets a bar, even one whose width came out as zero, such as an End equal to
        // Start or a span clamped to an edge of the window. Only a moment with no End that is not
        // Open gets a dot.
        if (piece.Width > 0 || item.Open || item.End is not null)
        {
            builder.OpenElement(12, "rect");
            builder.AddAttribute(13, "x", Number(x));
            builder.AddAttribute(14, "y", Number(middle - 6));
            // The bar is at least 3 units wide so a tiny span stays visible: a Width of 0.1 gives
            // 78, and a Width of 0 gives 3.
            builder.AddAttribute(15, "width", Number(Math.Max(piece.Width * Track, 3)));
            builder.AddAttribute(16, "height", "12");
            builder.AddAttribute(17, "rx", "2");
            // Open spans are drawn paler, 0.45 against 0.8, and the chosen item's outline is
            // appended to the style.
            builder.AddAttribute(18, "style", $"fill: {colour}; fill-opacity: {(item.Open ? "0.45" : "0.8")}{outline}");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(19, "circle");
            builder.AddAttribute(20, "cx", Number(x));
            builder.AddAttribute(21, "cy", Number(middle));
            builder.AddAttribute(22, "r", "5");
            builder.AddAttribute(23, "style", $"fill: {colour}{outline}");
            builder.CloseElement();
        }

        // The count badge sits 7 units right of the item's start and 7 units up from the row's
        // centre.
        if (item.Count > 1)
        {
            builder.OpenElement(24, "text");
            builder.AddAttribute(25, "x", Number(x + 7));
            builder.AddAttribute(26, "y", Number(middle - 7));
            builder.AddAttribute(27, "style", "fill: currentColor; font-size: 9px");
            builder.AddContent(28, "×" + item.Count.ToString(CultureInfo.CurrentCulture));
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Maps a share of the window onto the track: 0 gives 200, 0.5 gives 590 and 1 gives 980.
    /// </summary>
    private static double XOf(double place) => Head + place * Track;

    /// <summary>A head word cut to what fits before the track.</summary>
    private static string Cut(string text) => text.Length <= 30 ? text : text[..29] + "…";
}
