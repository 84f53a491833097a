using System.Globalization;

namespace ZenvoMex.Ui.Components.Logs;

/// <summary>
/// The viewer's clock: a line's instant, written in the zone and culture the viewer names.
/// <para>
/// The pattern is the culture's short date and long time, with milliseconds after the
/// seconds, separated by the culture's decimal separator.
/// </para>
/// </summary>
internal static class LogInstants
{
    // An instant whose month, day and hour all print with two digits, so it is as wide as
    // any instant the pattern can produce.
    private static readonly DateTime TheWidest = new(2000, 12, 28, 22, 59, 59, 999, DateTimeKind.Unspecified);

    /// <summary>Writes an instant in the given zone and culture.</summary>
    /// <param name="at">The instant.</param>
    public static string Format(DateTimeOffset at, TimeZoneInfo zone, CultureInfo culture)
    {
        // The offset is moved into the zone before formatting, so the line shows the zone's wall
        // time rather than the offset it came with.
        var time = TimeZoneInfo.ConvertTime(at, zone);

        return time.ToString(PatternOf(culture), culture);
    }

    /// <summary>How wide the widest instant is when written in the culture.</summary>
    public static int WidthIn(CultureInfo culture) => TheWidest.ToString(PatternOf(culture), culture).Length;

    // The milliseconds follow the seconds, with the culture's decimal separator quoted as a
    // literal between them.
    private static string PatternOf(CultureInfo culture)
    {
        var parts = culture.DateTimeFormat;
        var separator = culture.NumberFormat.NumberDecimalSeparator;
        // With the invariant culture this gives "MM/dd/yyyy HH:mm:ss'.'fff". The separator is
        // quoted so the pattern writes it as it is and does not read it as a format letter.
        return $"{parts.ShortDatePattern} {parts.LongTimePattern.Replace("ss", $"ss'{separator}'fff", StringComparison.Ordinal)}";
    }
}
