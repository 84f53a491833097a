/*
 * Finds a query's occurrences in a snapshot of log lines, either as plain ordinal text or as a
 * regex, and returns them in an immutable record that the caller passes back on the next call.
 * When the previous result has the same query and is usable, Search keeps its occurrences on lines
 * still present and scans only lines numbered above its Searched mark, so appended lines cost only
 * their own scan. Find appends each line's matches to one shared list, and Next and Previous move
 * the selection around that list.
 */
using System.Text.RegularExpressions;
using Jalronor.Sdk.Ui.Components.Forms;

namespace ZenvoMex.Ui.Components.Logs;

public static class LogSearch
{
    /// <summary>
    /// Timeout for each regex match call; a line that exceeds it contributes no occurrences rather
    /// than failing the search.
    /// </summary>
    public static readonly TimeSpan Limit = TimeSpan.FromMilliseconds(100);
    /// <summary>
    /// Budget for one whole pass; exceeding it discards all occurrences and reports TooSlow, which
    /// also stops the next call from reusing this result.
    /// </summary>
    public static readonly TimeSpan WholeLimit = TimeSpan.FromSeconds(2);

    internal static LogSearchResult Search(
        LogSnapshot lines,
        SearchQuery query,
        LogSearchResult before,
        TimeProvider time,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(lines);
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(time);

        // An invalid or too slow result carries no occurrences, so it cannot be extended and
        // forces a full scan.
        var incremental = before is not null
            && before.Query == query
            && !before.Invalid
            && !before.TooSlow;

        if (query.Text.Length is 0)
        {
            return new LogSearchResult { Query = query, Revision = lines.Revision };
        }

        Regex? expression = null;
        if (query.Regex)
        {
            try
            {
                var options = RegexOptions.Compiled
                    | (query.MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
                expression = new Regex(query.Text, options, LogSearch.Limit);
            }
            catch (ArgumentException)
            {
                return new LogSearchResult { Query = query, Invalid = true, Revision = lines.Revision };
            }
        }

        // With no entries, long.MaxValue makes the trim below drop every earlier occurrence.
        var oldest = lines.Entries.Count is 0 ? long.MaxValue : lines.Entries[0].Line.Number;
        var found = new List<LogOccurrence>();
        var index = -1;
        var searched = -1L;

        if (incremental)
        {
            var skipped = 0;
            while (skipped < before.Found.Count && before.Found[skipped].Line < oldest)
            {
                skipped++;
            }

            for (var i = skipped; i < before.Found.Count; i++)
            {
                found.Add(before.Found[i]);
            }

            // Shifts the selection along with the trim: in that example Index 3 becomes 1, while
            // Index 1, which points at a dropped line, becomes -1.
            index = before.Index >= skipped ? before.Index - skipped : -1;
            searched = before.Searched;
        }

        var start = time.GetTimestamp();
        foreach (var entry in lines.Entries)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (time.GetElapsedTime(start) > WholeLimit)
            {
                return new LogSearchResult
                {
                    Query = query,
                    TooSlow = true,
                    Revision = lines.Revision,
                };
            }

            var line = entry.Line;
            // Lines at or below the mark were already scanned for the reused result, and end
            // markers hold no searchable text.
            if (line.Number <= searched || line.IsEnd)
            {
                continue;
            }

            Find(line, query, expression, found);
        }

        if (lines.Entries.Count > 0)
        {
            // Max keeps the mark from moving back when the last entry is numbered below it.
            searched = Math.Max(
                searched,
                lines.Entries.Last().Line.Number);
        }

        // A fresh search selects the first occurrence, while an incremental one keeps the user's
        // place.
        return new LogSearchResult
        {
            Query = query,
            Found = found,
            Searched = searched,
            Revision = lines.Revision,
            Index = incremental
                ? index
                : found.Count > 0 ? 0 : -1,
        };
    }

    private static void Find(
        LogViewLine line,
        SearchQuery query,
        Regex? expression,
        List<LogOccurrence> found)
    {
        if (expression is not null)
        {
            // Remembers where this line's matches begin, so a timeout removes only them and keeps
            // earlier lines' results.
            var mark = found.Count;
            try
            {
                for (var match = expression.Match(line.Text); match.Success; match = match.NextMatch())
                {
                    // Zero-width matches would give empty marks and are skipped, while NextMatch
                    // still advances past them.
                    if (match.Length is 0)
                    {
                        continue;
                    }

                    found.Add(new LogOccurrence
                    {
                        Line = line.Number,
                        Start = match.Index,
                        Length = match.Length,
                    });
                }
            }
            catch (RegexMatchTimeoutException)
            {
                found.RemoveRange(mark, found.Count - mark);
            }

            return;
        }

        var comparison = query.MatchCase
            ? StringComparison.Ordinal
            : StringComparison.OrdinalIgnoreCase;
        var start = line.Text.IndexOf(query.Text, comparison);
        while (start >= 0)
        {
            found.Add(new LogOccurrence
            {
                Line = line.Number,
                Start = start,
                Length = query.Text.Length,
            });
            // Resumes after the whole match, so occurrences never overlap: "aa" in "aaaa" is found
            // at 0 and 2.
            start = line.Text.IndexOf(query.Text, start + query.Text.Length, comparison);
        }
    }
}

public sealed record LogSearchResult
{
    public required SearchQuery Query { get; init; }
    public bool Invalid { get; init; }
    public bool TooSlow { get; init; }
    public IReadOnlyList<LogOccurrence> Found { get; init; } = [];
    public long Searched { get; init; } = -1;
    public long Revision { get; init; } = -1;
    public int Index { get; init; } = -1;

    public int Total => Found.Count;
    public LogOccurrence? Selected => Index >= 0 ? Found[Index] : null;
    /// <summary>
    /// One-based for display, so no selection shows 0.
    /// </summary>
    public int Current => Index + 1;
    /// <summary>
    /// True only for a non-empty query whose result is neither invalid nor too slow.
    /// </summary>
    public bool Marks => Query.Text.Length > 0 && !Invalid && !TooSlow;

    public static LogSearchResult Of(SearchQuery query) =>
        new() { Query = query };

    public LogSearchResult Next() => Step(+1);
    public LogSearchResult Previous() => Step(-1);

    /// <summary>
    /// With no selection, Next picks the first occurrence and Previous the last; otherwise the
    /// double modulo wraps negatives, so Count 3, Index 0, by -1 gives ((-1 % 3) + 3) % 3 = 2.
    /// </summary>
    private LogSearchResult Step(int by) =>
        Found.Count is 0 ? this
        : this with
        {
            Index = Index < 0
                ? (by > 0 ? 0 : Found.Count - 1)
                : ((Index + by) % Found.Count + Found.Count) % Found.Count,
        };
}

internal sealed record LogSnapshot
{
    public required IReadOnlyList<LogEntry> Entries { get; init; }
    public required long Revision { get; init; }
    public required int SourceColumns { get; init; }
}
