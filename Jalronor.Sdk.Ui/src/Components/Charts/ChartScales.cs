using System.Globalization;
using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Ui.Components.Charts;

/// <summary>What the charts, the time lanes and the graph share: the time ticks, the wording of values and the tone colours.</summary>
internal static class ChartScales
{
    /// <summary>The steps a time axis may be ticked in, finest first.</summary>
    private static readonly TimeSpan[] TimeSteps =
    [
        TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(15),
        TimeSpan.FromMinutes(30), TimeSpan.FromHours(1), TimeSpan.FromHours(2), TimeSpan.FromHours(3),
        TimeSpan.FromHours(6), TimeSpan.FromHours(12), TimeSpan.FromDays(1), TimeSpan.FromDays(2), TimeSpan.FromDays(7),
    ];

    /// <summary>
    /// The ticks of a time axis from <paramref name="from"/> to <paramref name="to"/>: at most about six, on round
    /// local times of <paramref name="zone"/>, each with its place as a share of the span and its wording.
    /// </summary>
    public static IReadOnlyList<(double Place, string Text)> TicksOf(DateTimeOffset from, DateTimeOffset to, TimeZoneInfo zone)
    {
        var span = to - from;
        if (span <= TimeSpan.Zero)
        {
            return [];
        }

        var step = TimeSteps.FirstOrDefault(each => span.Ticks / each.Ticks <= 6, TimeSteps[^1]);
        // Whole days are worded by their date, anything finer by the time of day.
        var format = step >= TimeSpan.FromDays(1) ? "d MMM" : "t";
        var local = TimeZoneInfo.ConvertTime(from, zone);
        // The first tick is the first round local time at or after the start.
        var midnight = new DateTimeOffset(local.Date, local.Offset);
        var first = midnight.AddTicks((local - midnight).Ticks / step.Ticks * step.Ticks);
        if (first < local)
        {
            first += step;
        }

        var ticks = new List<(double, string)>();
        for (var at = first; at <= to; at += step)
        {
            ticks.Add(((at - from) / span, TimeZoneInfo.ConvertTime(at, zone).ToString(format, CultureInfo.CurrentCulture)));
        }

        return ticks;
    }

    /// <summary>
    /// The top of a value axis and the step of its ticks for values up to <paramref name="highest"/>: the step is round
    /// (1, 2 or 5 times a power of ten) in the unit <paramref name="format"/> words the highest value in, no finer than
    /// that wording shows, and at most four steps reach the top; one step for nothing above zero.
    /// </summary>
    public static (double Ceiling, double Step) ScaleOf(double highest, ChartValueFormat format)
    {
        var shownHighest = highest > 0 && !double.IsInfinity(highest) ? highest : 0;
        var unit = UnitOf(shownHighest, format);
        var finest = format switch
        {
            ChartValueFormat.Bytes or ChartValueFormat.Millicores when unit == 1 => 1,
            ChartValueFormat.Bytes or ChartValueFormat.Percentage => 0.1,
            ChartValueFormat.Millicores => 0.01,
            _ => unit == 1 ? 0.001 : 0.01,
        };
        var quarter = shownHighest / unit / 4;
        var step = finest;
        if (quarter > finest)
        {
            var power = Math.Pow(10, Math.Floor(Math.Log10(quarter)));
            step = new[] { 1, 2, 5, 10 }.Select(each => each * power).First(each => each >= quarter * (1 - 1e-9));
        }

        var steps = Math.Max(1, Math.Ceiling(shownHighest / unit / step - 1e-9));
        return (steps * step * unit, step * unit);
    }

    /// <summary>What one of the unit that <paramref name="format"/> words <paramref name="value"/> in is worth.</summary>
    private static double UnitOf(double value, ChartValueFormat format)
    {
        switch (format)
        {
            case ChartValueFormat.Percentage:
                return 0.01;
            case ChartValueFormat.Millicores:
                return value < 1000 ? 1 : 1000;
            case ChartValueFormat.Bytes:
                var unit = 1d;
                for (var times = 0; value >= unit * 1024 && times < 5; times++)
                {
                    unit *= 1024;
                }

                return unit;
            default:
                return value switch { >= 1e9 => 1e9, >= 1e6 => 1e6, >= 1e4 => 1e3, _ => 1 };
        }
    }

    /// <summary><paramref name="value"/> worded in <paramref name="format"/>.</summary>
    public static string Say(double value, ChartValueFormat format)
    {
        var culture = CultureInfo.CurrentCulture;
        switch (format)
        {
            case ChartValueFormat.Percentage:
                return (value * 100).ToString("0.#", culture) + " %";
            case ChartValueFormat.Rate:
                return Short(value) + "/s";
            case ChartValueFormat.Millicores:
                return Math.Abs(value) < 1000 ? value.ToString("0", culture) + "m" : (value / 1000).ToString("0.##", culture);
            case ChartValueFormat.Bytes:
                string[] units = ["B", "KiB", "MiB", "GiB", "TiB", "PiB"];
                var unit = 0;
                while (Math.Abs(value) >= 1024 && unit < units.Length - 1)
                {
                    value /= 1024;
                    unit++;
                }

                return value.ToString(unit == 0 ? "0" : "0.#", culture) + " " + units[unit];
            default:
                return Short(value);
        }

        static string Short(double value) => Math.Abs(value) switch
        {
            >= 1e9 => (value / 1e9).ToString("0.##", CultureInfo.CurrentCulture) + "G",
            >= 1e6 => (value / 1e6).ToString("0.##", CultureInfo.CurrentCulture) + "M",
            >= 1e4 => (value / 1e3).ToString("0.##", CultureInfo.CurrentCulture) + "k",
            _ => value.ToString("0.###", CultureInfo.CurrentCulture),
        };
    }

    /// <summary>The colour <paramref name="tone"/> is drawn in; the stylesheet may override it through the variable.</summary>
    public static string ColourOf(StatusTone tone) => tone switch
    {
        StatusTone.Info => "var(--tone-info, #3574f0)",
        StatusTone.Success => "var(--tone-success, #369650)",
        StatusTone.Warning => "var(--tone-warning, #c27d04)",
        StatusTone.Error => "var(--tone-error, #db3b4b)",
        StatusTone.Danger => "var(--tone-danger, #c9303f)",
        StatusTone.Negative => "var(--tone-negative, #a0555c)",
        _ => "var(--tone-neutral, #818594)",
    };

    /// <summary>The colour of the <paramref name="index"/>th series.</summary>
    public static string SeriesColourOf(int index)
    {
        string[] palette = ["#3574f0", "#e55b7b", "#369650", "#c27d04", "#8f5fd5", "#1a9ba3", "#d2691e", "#5f6b7a"];
        return palette[index % palette.Length];
    }
}
