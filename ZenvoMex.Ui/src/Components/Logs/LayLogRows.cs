/*
 * Turns a snapshot of log lines into the rows a log view draws. Each line can be soft-wrapped to
 * the width left after the timestamp and source columns, and its search hits are split out as
 * marked pieces. HandleAsync takes a snapshot and runs Lay synchronously. Lay walks the entries in
 * order and reuses rows from the earlier result in Before when its layout inputs match. Other rows
 * are built through PiecesOf, which cuts text around hits, and Write, which notes the first row
 * holding the selected hit.
 */
using System.Globalization;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace ZenvoMex.Ui.Components.Logs;

/// <summary>
/// Before, when given, is the previous result; its rows are reused only under the conditions Lay
/// checks.
/// </summary>
internal sealed record LayLogRows : IQuery<LogRowsLaid>
{
    public required LogLines Lines { get; init; }
    public bool SoftWrap { get; init; }
    public bool Timestamps { get; init; }
    public int Columns { get; init; }
    public required CultureInfo Culture { get; init; }
    public LogSearchResult? Search { get; init; }
    public bool Filtered { get; init; }
    public required string EndText { get; init; }
    public LogRowsLaid? Before { get; init; }
}

internal sealed class LayLogRowsHandler : IQueryHandler<LayLogRows, LogRowsLaid>
{
    public Task<LogRowsLaid> HandleAsync(LayLogRows query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        return Task.FromResult(Lay(query, query.Lines.Snapshot(), cancellationToken));
    }

    private static LogRowsLaid Lay(LayLogRows query, LogSnapshot lines, CancellationToken cancellationToken)
    {
        int stampColumns = LogInstants.WidthIn(query.Culture);
        int sourceColumns = lines.SourceColumns;
        // Width left for message text. With Columns 80, timestamps off and no source column, text
        // gets 80. When the subtractions reach zero or below, or Columns is 0, it is held at 1.
        int textColumns = Math.Max(1, query.Columns - (query.Timestamps ? stampColumns + LogView.GapAfterTheInstant : 0) - (sourceColumns > 0 ? sourceColumns + LogView.GapAfterTheSource : 0));
        // Hits count only when the search asks for marks; otherwise search stays null and nothing
        // is filtered or highlighted.
        LogSearchResult? search = query.Search?.Marks == true ? query.Search : null;
        IReadOnlyList<LogOccurrence> occurrences = search?.Found ?? Array.Empty<LogOccurrence>();
        LogOccurrence? selected = search?.Selected;

        // Wrapping needs a known width, so Columns 0 turns it off even when SoftWrap is set.
        bool wraps = query.SoftWrap && query.Columns > 0;
        var way = new LogRowsWay(query.SoftWrap, query.Timestamps, query.Columns, stampColumns, sourceColumns, search is not null && query.Filtered,
            query.EndText, search?.Query);
        // Earlier rows are reusable only when every layout input in the way matches and the result
        // came from this same LogLines instance, compared by reference.
        LogRowsLaid? before = query.Before is { Way: { } was } front && was == way && ReferenceEquals(front.From, query.Lines) ? front : null;
        IReadOnlyList<LogViewRow> standing = before?.List ?? Array.Empty<LogViewRow>();
        int atNext = 0;
        int atOccurrence = 0;

        var rows = new List<LogViewRow>(lines.Entries.Count);
        int currentRow = -1;
        var lineOccurrences = new List<LogOccurrence>();
        foreach (LogEntry entry in lines.Entries)
        {
            cancellationToken.ThrowIfCancellationRequested();
            LogViewLine line = entry.Line;
            // Standing rows are ordered by line number, so this cursor only moves forward,
            // skipping rows of lines absent from this snapshot.
            while (atNext < standing.Count && standing[atNext].Key.Line < line.Number)
            {
                atNext++;
            }
            // A line keeps its earlier rows if it was laid last time, is no later than MarkedUpTo
            // and holds neither the previous nor the current selected hit, whose current-hit flag
            // may change. A line that filtering dropped had no rows, so it stays dropped.
            if (before is not null && line.Number <= before.Last && line.Number <= before.MarkedUpTo
                && line.Number != before.Selected?.Line && line.Number != selected?.Line)
            {
                while (atNext < standing.Count && standing[atNext].Key.Line == line.Number)
                {
                    rows.Add(standing[atNext]);
                    atNext++;
                }
                continue;
            }
            lineOccurrences.Clear();
            if (search is not null)
            {
                // Occurrences are read in line order; this loop also skips hits on reused lines,
                // which were not consumed when those lines were copied.
                while (atOccurrence < occurrences.Count && occurrences[atOccurrence].Line <= line.Number)
                {
                    if (occurrences[atOccurrence].Line == line.Number)
                    {
                        lineOccurrences.Add(occurrences[atOccurrence]);
                    }
                    atOccurrence++;
                }
                // In filtered mode a line with no hit yields no row at all.
                if (query.Filtered && lineOccurrences.Count == 0)
                {
                    continue;
                }
            }

            if (line.IsEnd)
            {
                rows.Add(new LogViewRow { Key = (line.Number, 0), Text = query.EndText, IsEnd = true });
                continue;
            }
            // With timestamps on, a line without a time gets an empty string, so null always means
            // timestamps are off.
            string? time = query.Timestamps ? (entry.Time ?? string.Empty) : null;
            // Lines that fit, and every line when not wrapping, take one row; without wrapping,
            // occurrence offsets are used as-is against the raw text.
            if (!wraps || entry.Expanded.Length <= textColumns)
            {
                string text = wraps ? entry.Expanded : line.Text;
                Write(new LogViewRow
                {
                    Key = (line.Number, 0), Text = text, Time = time, Source = line.Source,
                    IsNotice = line.IsNotice, Message = line.Message,
                    Pieces = PiecesOf(text, lineOccurrences, selected, wraps ? entry.Columns : null, 0),
                }, ref rows, ref currentRow);
                continue;
            }
            string expanded = entry.Expanded;
            int continuation = 0;
            int from = 0;
            while (from < expanded.Length)
            {
                // With textColumns 10 and a 25-char expanded line, slices of 10, 10 and 5 get
                // continuation 0, 1 and 2.
                int taken = Math.Min(textColumns, expanded.Length - from);
                // Avoids ending a slice between a high surrogate and its partner; the taken > 1
                // test keeps each step at one char or more, so the loop always advances.
                if (taken > 1 && from + taken < expanded.Length && char.IsHighSurrogate(expanded[from + taken - 1]))
                {
                    taken--;
                }
                string slice = expanded.Substring(from, taken);
                Write(new LogViewRow
                {
                    Key = (line.Number, continuation), Text = slice,
                    Time = continuation == 0 ? time : query.Timestamps ? string.Empty : null,
                    Source = continuation == 0 ? line.Source : null,
                    IsNotice = line.IsNotice, Message = line.Message,
                    IsWrapped = continuation > 0,
                    Pieces = PiecesOf(slice, lineOccurrences, selected, entry.Columns, from),
                }, ref rows, ref currentRow);
                from += taken;
                continuation++;
            }
        }
        // List keeps the mutable row list for the next call to reuse. Last is -1 for an empty
        // snapshot. MarkedUpTo is long.MaxValue when nothing is marked, so every laid line stays
        // reusable.
        return new LogRowsLaid { Rows = rows.AsReadOnly(), List = rows, Revision = lines.Revision,
            CurrentRow = currentRow, TimeColumns = stampColumns, SourceColumns = sourceColumns,
            Search = query.Search, Way = way, From = query.Lines, Last = lines.Entries.Count > 0 ? lines.Entries[^1].Line.Number : -1,
            MarkedUpTo = search?.Searched ?? long.MaxValue, Selected = selected };
    }

    /// <summary>
    /// Sets currentRow to the index this row will take if it holds the selected hit and no earlier
    /// row did; the row is added either way.
    /// </summary>
    private static void Write(LogViewRow row, ref List<LogViewRow> rows, ref int currentRow)
    {
        if (currentRow < 0)
        {
            foreach (LogViewPiece piece in row.Pieces)
            {
                if (piece.IsCurrent)
                {
                    currentRow = rows.Count;
                    break;
                }
            }
        }
        rows.Add(row);
    }

    /// <summary>
    /// Occurrence offsets are mapped through columns when given, then clamped to the slice window
    /// that begins at start and rebased. With start 10, a 10-char slice and a hit mapped to 8..13,
    /// the mark covers text[0..3].
    /// </summary>
    private static IReadOnlyList<LogViewPiece> PiecesOf(string text, List<LogOccurrence> occurrences,
        LogOccurrence? selected, int[]? columns, int start)
    {
        if (occurrences.Count == 0)
        {
            return Array.Empty<LogViewPiece>();
        }
        var pieces = new List<LogViewPiece>();
        int last = 0;
        foreach (LogOccurrence occurrence in occurrences)
        {
            // Hits ending past the last column-map entry are skipped rather than indexed out of
            // range.
            if (occurrence.Start + occurrence.Length > (columns?.Length - 1 ?? int.MaxValue))
            {
                continue;
            }
            int from = Math.Max(start, columns?[occurrence.Start] ?? occurrence.Start) - start;
            int to = Math.Min(start + text.Length, columns?[occurrence.Start + occurrence.Length] ?? occurrence.Start + occurrence.Length) - start;
            // A hit wholly outside this slice gives an empty range and is dropped.
            if (to <= from)
            {
                continue;
            }
            if (from > last)
            {
                pieces.Add(new LogViewPiece { Text = text[last..from] });
            }
            pieces.Add(new LogViewPiece { Text = text[from..to], IsMark = true, IsCurrent = occurrence == selected });
            last = to;
        }
        // A slice that none of the line's hits reach gets no pieces, just like a line without
        // hits.
        if (pieces.Count == 0)
        {
            return Array.Empty<LogViewPiece>();
        }
        if (last < text.Length)
        {
            pieces.Add(new LogViewPiece { Text = text[last..] });
        }
        return pieces;
    }
}
