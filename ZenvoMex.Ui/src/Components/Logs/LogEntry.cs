using System.Globalization;
using System.Text;

namespace ZenvoMex.Ui.Components.Logs;

/// <summary>
/// One finished line as the view may show it. Its time is written in the viewer's zone
/// and culture, and its tabs are expanded into spaces. Both are done once, when the line
/// arrives, and not each time it is laid out.
/// <para>Only <see cref="LogLines" /> makes one.</para>
/// </summary>
internal sealed record LogEntry
{
    /// <summary>What a '\t' is a multiple of: tab stops every eight columns.</summary>
    public const int TabSize = 8;

    /// <summary>The line itself.</summary>
    public required LogViewLine Line { get; init; }

    /// <summary>
    /// The line's instant in the viewer's zone and culture. Null for a line that has no
    /// instant at all.
    /// </summary>
    public string? Time { get; init; }

    /// <summary>
    /// <see cref="Line" />'s <see cref="LogViewLine.Text" /> with its tabs expanded into
    /// spaces. A line with no tabs is exactly its text and is not copied.
    /// </summary>
    public required string Expanded { get; init; }

    /// <summary>
    /// The column of <see cref="Expanded" /> that each character of the line's text starts
    /// at. It has one entry more at the end, which is the column the text ends at.
    /// <c>null</c> for a line with no tabs in it, the common case.
    /// </summary>
    public int[]? Columns { get; init; }

    /// <summary>Finishes a line: its time and its tabs.</summary>
    public static LogEntry Of(LogViewLine line, TimeZoneInfo zone, CultureInfo culture)
    {
        // The expansion returns the very same string when there is no tab, which is how the
        // initializer below tells that Columns can stay null and no copy is made.
        var expanded = WithTheTabsExpanded(line.Text);
        return new LogEntry
        {
            Line = line,
            Time = line.At is { } at ? LogInstants.Format(at, zone, culture) : null,
            Expanded = expanded,
            Columns = ReferenceEquals(expanded, line.Text) ? null : ColumnsOf(line.Text),
        };
    }

    private static int[] ColumnsOf(string text)
    {
        var columns = new int[text.Length + 1];
        var column = 0;
        for (var at = 0; at < text.Length; at++)
        {
            columns[at] = column;
            // A tab moves to the next multiple of TabSize and always takes at least one column.
            // From column 3 it moves 5 to column 8; from column 8 it moves a whole 8 to column 16.
            column += text[at] == '\t' ? TabSize - column % TabSize : 1;
        }

        columns[text.Length] = column;
        return columns;
    }

    private static string WithTheTabsExpanded(string text)
    {
        if (!text.Contains('\t', StringComparison.Ordinal))
            return text;

        var expanded = new StringBuilder(text.Length + TabSize);
        foreach (var letter in text)
        {
            // The builder's length is the current column, since every letter before it took one
            // column. This keeps the spaces here in step with the columns ColumnsOf works out.
            if (letter == '\t')
                expanded.Append(' ', TabSize - expanded.Length % TabSize);
            else
                expanded.Append(letter);
        }

        return expanded.ToString();
    }
}
