using System.Globalization;
using System.Text;

namespace Jalronor.Sdk.Ui.Components.Charts;

/// <summary>
/// What a <see cref="LineChart"/> draws, laid out once: the series as paths over the window, the value scale, the
/// guides and the marks, all in the chart's own coordinates (<see cref="Width"/> by <see cref="Height"/>).
/// </summary>
public sealed class LineChartDrawing
{
    /// <summary>The width of the chart's picture, in its own units.</summary>
    public const double Width = 640;

    /// <summary>The height of the chart's picture, in its own units.</summary>
    public const double Height = 220;

    /// <summary>Where the plot starts, leaving room for the value ticks on its left.</summary>
    internal const double Left = 64;

    internal const double Top = 8;

    internal const double PlotWidth = Width - Left - 8;

    /// <summary>The plot's height, leaving room for the time ticks below it.</summary>
    internal const double PlotHeight = Height - Top - 28;

    private LineChartDrawing()
    {
    }

    public IReadOnlyList<ChartSeries> Series { get; private set; } = [];

    public IReadOnlyList<ChartGuide> Guides { get; private set; } = [];

    /// <summary>The marks inside the window.</summary>
    public IReadOnlyList<ChartMark> Marks { get; private set; } = [];

    public DateTimeOffset From { get; private set; }

    public DateTimeOffset To { get; private set; }

    public ChartValueFormat Format { get; private set; }

    /// <summary>The value at the top of the plot: a round number at or above every shown point and every guide.</summary>
    public double Ceiling { get; private set; }

    /// <summary>No series has a point in the window: the chart shows its empty content instead.</summary>
    public bool IsEmpty { get; private set; }

    /// <summary>Each shown series with its place among all series, its path, and the dot of a lone point.</summary>
    internal IReadOnlyList<(ChartSeries Series, int Index, string Path, IReadOnlyList<(double X, double Y)> Dots)> Lines { get; private set; } = [];

    internal IReadOnlyList<(double Y, string Text)> ValueTicks { get; private set; } = [];

    internal IReadOnlyList<(double X, string Text)> TimeTicks { get; private set; } = [];

    /// <summary>
    /// Lays out <paramref name="series"/> over the window from <paramref name="from"/> to <paramref name="to"/>, with
    /// the levels of <paramref name="guides"/> and the moments of <paramref name="marks"/>, its values worded in
    /// <paramref name="format"/>.
    /// </summary>
    public static LineChartDrawing Of(
        IReadOnlyList<ChartSeries> series,
        DateTimeOffset from,
        DateTimeOffset to,
        IReadOnlyList<ChartGuide>? guides = null,
        IReadOnlyList<ChartMark>? marks = null,
        ChartValueFormat format = ChartValueFormat.Number)
    {
        ArgumentNullException.ThrowIfNull(series);
        guides ??= [];
        // Only the points inside the window are drawn, and only the shown ones and the guides set the scale.
        var inside = series.Select(each => each.Points.Where(point => point.At >= from && point.At <= to).ToArray()).ToArray();
        var highest = guides.Select(guide => guide.Value)
            .Concat(inside.Where((_, index) => !series[index].Hidden).SelectMany(points => points.Select(point => point.Value)))
            .DefaultIfEmpty(0)
            .Max();
        var (ceiling, step) = ChartScales.ScaleOf(highest, format);
        var drawing = new LineChartDrawing
        {
            Series = series,
            Guides = guides,
            Marks = (marks ?? []).Where(mark => (mark.End ?? mark.At) >= from && mark.At <= to).ToArray(),
            From = from,
            To = to,
            Format = format,
            Ceiling = ceiling,
            IsEmpty = inside.All(points => points.Length == 0),
        };

        var lines = new List<(ChartSeries, int, string, IReadOnlyList<(double, double)>)>();
        for (var index = 0; index < series.Count; index++)
        {
            if (series[index].Hidden)
            {
                continue;
            }

            var path = new StringBuilder();
            var dots = new List<(double, double)>();
            foreach (var point in inside[index])
            {
                var (x, y) = (drawing.XOf(point.At), drawing.YOf(point.Value));
                path.Append(path.Length == 0 ? "M" : " L").Append(Number(x)).Append(',').Append(Number(y));
                dots.Add((x, y));
            }

            // A lone point makes no line, so it is drawn as a dot.
            lines.Add((series[index], index, path.ToString(), dots.Count == 1 ? dots : []));
        }

        drawing.Lines = lines;
        drawing.ValueTicks = Enumerable.Range(0, (int)Math.Round(ceiling / step) + 1).Select(each => (drawing.YOf(each * step), ChartScales.Say(each * step, format))).ToArray();
        drawing.TimeTicks = ChartScales.TicksOf(from, to, TimeZoneInfo.Local).Select(tick => (Left + tick.Place * PlotWidth, tick.Text)).ToArray();
        return drawing;
    }

    /// <summary><paramref name="value"/> worded in the chart's format.</summary>
    public string Say(double value) => ChartScales.Say(value, Format);

    /// <summary>Where <paramref name="at"/> falls across the chart, clamped to the window.</summary>
    internal double XOf(DateTimeOffset at)
    {
        var span = (To - From).Ticks;
        var share = span <= 0 ? 0 : Math.Clamp((double)(at - From).Ticks / span, 0, 1);
        return Left + share * PlotWidth;
    }

    /// <summary>Where <paramref name="value"/> falls down the chart, clamped to the plot.</summary>
    internal double YOf(double value) => Top + PlotHeight * (1 - Math.Clamp(value / Ceiling, 0, 1));

    internal static string Number(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);
}
