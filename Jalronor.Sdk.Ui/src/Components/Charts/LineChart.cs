/*
 * Renders a LineChartDrawing as a hand-built SVG figure: grid lines with value words, then time
 * words, marks, guides, and series lines with their dots, followed by a legend of buttons. Every
 * position comes from the drawing's ticks, XOf, YOf and Lines, together with the layout constants
 * and the Number formatter imported from LineChartDrawing. Later SVG elements paint over earlier
 * ones, so the build order decides what sits on top. The component keeps no state of its own:
 * choosing a mark or pressing a legend entry only raises a callback with a key. A toggle therefore
 * shows only once a drawing with the changed Hidden flag is passed in.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using static Jalronor.Sdk.Ui.Components.Charts.LineChartDrawing;

namespace Jalronor.Sdk.Ui.Components.Charts;

/// <summary>
/// Draws a <see cref="LineChartDrawing"/> in SVG: the value scale, the guides, the marks and the series, with a legend
/// whose entries toggle the series. A drawing with nothing in its window shows <see cref="Empty"/> instead.
/// </summary>
public sealed class LineChart : ComponentBase
{
    /// <summary>
    /// May be null, which renders the same as an empty drawing.
    /// </summary>
    [Parameter, EditorRequired]
    public required LineChartDrawing? Drawing { get; set; }

    /// <summary>What screen readers call the chart.</summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>A legend entry was pressed, with its series' key.</summary>
    [Parameter]
    public EventCallback<string> OnSeriesToggle { get; set; }

    /// <summary>A mark was chosen, with its key.</summary>
    [Parameter]
    public EventCallback<string> OnMarkSelect { get; set; }

    /// <summary>What shows when the window holds no point.</summary>
    [Parameter]
    public RenderFragment? Empty { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "figure");
        builder.AddAttribute(1, "class", "line-chart");
        builder.AddAttribute(2, "aria-label", Label);
        // Null and IsEmpty both take this branch. It closes both the div and the figure itself
        // before returning, so the two CloseElement calls must stay paired with the two opens.
        if (Drawing is not { IsEmpty: false } drawing)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "line-chart-empty");
            builder.AddContent(5, Empty);
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(6, "svg");
        builder.AddAttribute(7, "class", "line-chart-plot");
        // The coordinates are in drawing units, and the viewBox lets CSS scale the whole plot.
        builder.AddAttribute(8, "viewBox", $"0 0 {Number(Width)} {Number(Height)}");
        builder.AddAttribute(9, "role", "img");
        builder.AddAttribute(10, "aria-label", Label);

        // The value scale: a line and a word for each quarter of the ceiling.
        foreach (var (y, text) in drawing.ValueTicks)
        {
            builder.OpenElement(11, "line");
            builder.AddAttribute(12, "class", "line-chart-grid");
            builder.AddAttribute(13, "x1", Number(Left));
            builder.AddAttribute(14, "x2", Number(Left + PlotWidth));
            builder.AddAttribute(15, "y1", Number(y));
            builder.AddAttribute(16, "y2", Number(y));
            builder.AddAttribute(17, "style", "stroke: var(--chart-grid, #8884); stroke-width: 1");
            builder.CloseElement();
            builder.OpenRegion(18);
            // The word is right-aligned six units left of the plot, and four units below its line
            // so it sits roughly centred on the line.
            Text(builder, Left - 6, y + 4, "end", "line-chart-value", text);
            builder.CloseRegion();
        }

        foreach (var (x, text) in drawing.TimeTicks)
        {
            builder.OpenRegion(19);
            // Time words sit centred on their tick, 18 units below the bottom of the plot.
            Text(builder, x, Top + PlotHeight + 18, "middle", "line-chart-time", text);
            builder.CloseRegion();
        }

        // The marks go under the lines: a band for a span, a rule for a moment.
        foreach (var mark in drawing.Marks)
        {
            var key = mark.Key;
            var colour = ChartScales.ColourOf(mark.Tone);
            var x = drawing.XOf(mark.At);
            builder.OpenElement(20, "g");
            // Keys let the diff match marks across renders when the list changes. Blazor throws
            // when siblings share a key, so mark keys must be unique within one drawing.
            builder.SetKey(key);
            builder.AddAttribute(21, "class", "line-chart-mark");
            builder.AddAttribute(22, "data-mark", key);
            builder.AddAttribute(23, "role", "button");
            builder.AddAttribute(24, "tabindex", "0");
            builder.AddAttribute(25, "aria-label", mark.Label);
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnMarkSelect.InvokeAsync(key)));
            // Enter and Space choose the mark the same way a click does, since tabindex 0 makes
            // the group reachable by keyboard. Any other key returns a completed task and does
            // nothing.
            builder.AddAttribute(27, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, pressed => pressed.Key is "Enter" or " " ? OnMarkSelect.InvokeAsync(key) : Task.CompletedTask));
            builder.OpenElement(28, "title");
            builder.AddContent(29, mark.Label);
            builder.CloseElement();
            // Only an End later than At draws a band; an End at or before At falls back to a rule.
            // The width is kept at least 1, so a span from x 100 to x 100.4 still shows a one-unit
            // band.
            if (mark.End is { } end && end > mark.At)
            {
                builder.OpenElement(30, "rect");
                builder.AddAttribute(31, "x", Number(x));
                builder.AddAttribute(32, "y", Number(Top));
                builder.AddAttribute(33, "width", Number(Math.Max(drawing.XOf(end) - x, 1)));
                builder.AddAttribute(34, "height", Number(PlotHeight));
                builder.AddAttribute(35, "style", $"fill: {colour}; fill-opacity: 0.15");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(36, "line");
                builder.AddAttribute(37, "x1", Number(x));
                builder.AddAttribute(38, "x2", Number(x));
                builder.AddAttribute(39, "y1", Number(Top));
                builder.AddAttribute(40, "y2", Number(Top + PlotHeight));
                builder.AddAttribute(41, "style", $"stroke: {colour}; stroke-width: 2");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        foreach (var guide in drawing.Guides)
        {
            var y = drawing.YOf(guide.Value);
            builder.OpenElement(42, "g");
            builder.AddAttribute(43, "class", "line-chart-guide");
            builder.OpenElement(44, "line");
            builder.AddAttribute(45, "x1", Number(Left));
            builder.AddAttribute(46, "x2", Number(Left + PlotWidth));
            builder.AddAttribute(47, "y1", Number(y));
            builder.AddAttribute(48, "y2", Number(y));
            builder.AddAttribute(49, "style", "stroke: var(--chart-guide, #888); stroke-width: 1; stroke-dasharray: 2 3");
            builder.CloseElement();
            builder.OpenRegion(50);
            // The label ends two units inside the right edge of the plot and three units above the
            // line, with the level worded by the drawing's own format.
            Text(builder, Left + PlotWidth - 2, y - 3, "end", "line-chart-guide-label", $"{guide.Name}: {drawing.Say(guide.Value)}");
            builder.CloseRegion();
            builder.CloseElement();
        }

        // The index selects the palette colour. Line and legend swatch match only when this index
        // equals the series' position in drawing.Series, which the legend loop uses.
        foreach (var (series, index, path, dots) in drawing.Lines)
        {
            var colour = ChartScales.SeriesColourOf(index);
            builder.OpenElement(51, "path");
            builder.SetKey(series.Key);
            builder.AddAttribute(52, "class", "line-chart-line");
            builder.AddAttribute(53, "data-series", series.Key);
            builder.AddAttribute(54, "d", path);
            // Dashed series add a 5-on, 4-off dash pattern to the same colour and width.
            builder.AddAttribute(55, "style", $"fill: none; stroke: {colour}; stroke-width: 1.5{(series.Dashed ? "; stroke-dasharray: 5 4" : "")}");
            builder.CloseElement();
            foreach (var (x, y) in dots)
            {
                builder.OpenElement(56, "circle");
                builder.AddAttribute(57, "cx", Number(x));
                builder.AddAttribute(58, "cy", Number(y));
                builder.AddAttribute(59, "r", "3");
                builder.AddAttribute(60, "style", $"fill: {colour}");
                builder.CloseElement();
            }
        }

        // Closes the svg, so the legend that follows sits outside the plot and inside the figure.
        builder.CloseElement();

        // The legend: every series, shown or not, so a hidden one can be brought back.
        builder.OpenElement(61, "figcaption");
        builder.AddAttribute(62, "class", "line-chart-legend");
        for (var index = 0; index < drawing.Series.Count; index++)
        {
            var series = drawing.Series[index];
            var key = series.Key;
            builder.OpenElement(63, "button");
            builder.SetKey(key);
            builder.AddAttribute(64, "type", "button");
            builder.AddAttribute(65, "class", series.Hidden ? "line-chart-key line-chart-key-hidden" : "line-chart-key");
            builder.AddAttribute(66, "data-series", key);
            // Pressed means the series is shown, so a hidden series reads as not pressed.
            builder.AddAttribute(67, "aria-pressed", series.Hidden ? "false" : "true");
            builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSeriesToggle.InvokeAsync(key)));
            builder.OpenElement(69, "span");
            builder.AddAttribute(70, "class", "line-chart-swatch");
            // The swatch copies its line's colour and dash, and a hidden series is faded to 40%
            // opacity.
            builder.AddAttribute(71, "style", $"display: inline-block; width: 12px; height: 0; vertical-align: middle; margin-right: 4px; border-top: 2px {(series.Dashed ? "dashed" : "solid")} {ChartScales.SeriesColourOf(index)}{(series.Hidden ? "; opacity: 0.4" : "")}");
            builder.CloseElement();
            builder.AddContent(72, series.Name);
            builder.CloseElement();
        }

        builder.CloseElement();
        // Closes the figure opened at the start of the method.
        builder.CloseElement();
    }

    /// <summary>A word of the chart; each caller sets it in a region of its own, so its sequence numbers stand apart.</summary>
    private static void Text(RenderTreeBuilder builder, double x, double y, string anchor, string @class, string text)
    {
        builder.OpenElement(0, "text");
        builder.AddAttribute(1, "class", @class);
        builder.AddAttribute(2, "x", Number(x));
        builder.AddAttribute(3, "y", Number(y));
        builder.AddAttribute(4, "text-anchor", anchor);
        builder.AddAttribute(5, "style", "fill: currentColor; font-size: 11px");
        builder.AddContent(6, text);
        builder.CloseElement();
    }
}
