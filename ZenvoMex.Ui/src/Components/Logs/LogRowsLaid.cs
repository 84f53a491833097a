using Jalronor.Sdk.Ui.Components.Forms;

namespace ZenvoMex.Ui.Components.Logs;

/// <summary>
/// The rows laid out for the console, and the log they were laid out from: what the viewer
/// keeps between runs, and what it sizes its columns by.
/// </summary>
internal sealed record LogRowsLaid
{
    /// <summary>
    /// The state every log starts out with: nothing laid out, so the first render lays it
    /// out like any other.
    /// </summary>
    public static LogRowsLaid None { get; } = new() { Rows = Array.Empty<LogViewRow>(), Revision = -1 };

    /// <summary>The rows that were laid out.</summary>
    public required ICollection<LogViewRow> Rows { get; init; }

    /// <summary>The log's revision when those rows were laid out.</summary>
    public required long Revision { get; init; }

    /// <summary>The current row, -1 for none.</summary>
    public int CurrentRow { get; init; } = -1;

    /// <summary>The columns the time takes.</summary>
    public int TimeColumns { get; init; }

    /// <summary>The columns the source takes.</summary>
    public int SourceColumns { get; init; }

    /// <summary>The search the rows were laid out for, if any.</summary>
    public LogSearchResult? Search { get; init; }

    /// <summary>The rows as a list, by index.</summary>
    internal IReadOnlyList<LogViewRow> List { get; init; } = [];

    /// <summary>The log the rows were laid out from.</summary>
    internal LogLines? From { get; init; }

    /// <summary>The way the rows were laid out.</summary>
    internal LogRowsWay? Way { get; init; }

    /// <summary>The number of the last line laid out, -1 for none.</summary>
    internal long Last { get; init; } = -1;

    /// <summary>The line number up to which the search has marked the lines.</summary>
    internal long MarkedUpTo { get; init; } = long.MaxValue;

    /// <summary>The occurrence that is selected, if any.</summary>
    internal LogOccurrence? Selected { get; init; }
}

/// <summary>
/// The ways the viewer was laid out for, kept whole rather than as loose values that could
/// be paired the wrong way round.
/// </summary>
/// <param name="SoftWrap">Whether the rows were laid out with soft wrap.</param>
/// <param name="Timestamps">Whether the rows were laid out with their instants.</param>
/// <param name="Columns">How many characters the log message's text was allowed.</param>
/// <param name="TimeColumns">The columns the time and date take.</param>
/// <param name="SourceColumns">The columns the source takes.</param>
/// <param name="Filtered">Whether the rows were laid out for a search: only the lines the
/// search found, rather than every line in turn.</param>
/// <param name="EndText">The log's end message.</param>
/// <param name="Query">What the log is searched for.</param>
internal sealed record LogRowsWay(
    bool SoftWrap,
    bool Timestamps,
    int Columns,
    int TimeColumns,
    int SourceColumns,
    bool Filtered,
    string EndText,
    SearchQuery Query);
