/*
 * Loads four lines into a LogLines set to UTC and the invariant culture, then searches them for
 * "error". It lays the rows out three ways: all lines plus the end text, only the matching lines,
 * and the matching lines soft-wrapped at eight columns. The search result goes into each layout,
 * which splits the matched text into marked pieces and flags the current match.
 */
using System.Globalization;
using Jalronor.Sdk.Ui.Components.Forms;
using ZenvoMex.Ui.Components.Logs;

namespace ZenvoMex.Ui.Tests;

public sealed class LogTests : UiContext
{
    [Fact]
    public async Task A_search_marks_its_matches_and_the_filter_keeps_only_their_rows()
    {
        var lines = new LogLines(TimeZoneInfo.Utc, CultureInfo.InvariantCulture);
        lines.Append(["starting web", "error: disk full", "ready", "another ERROR here"]);
        // Ends the log, after which the layout appends EndText as a final row.
        lines.End();

        var search = await Dispatcher.QueryAsync(new SearchLog { Lines = lines, Query = new SearchQuery { Text = "error" } });
        // Both "error" and "ERROR" are counted, so matching ignores case. Current 1 is the first
        // match, which sits on row index 1 as CurrentRow shows.
        Assert.Equal(2, search.Total);
        Assert.Equal(1, search.Current);

        LayLogRows Lay(bool filtered, bool wrap = false, int columns = 0) => new()
        {
            Lines = lines, Culture = CultureInfo.InvariantCulture, EndText = "end",
            Search = search, Filtered = filtered, SoftWrap = wrap, Columns = columns,
        };

        var all = await Dispatcher.QueryAsync(Lay(filtered: false));
        Assert.Equal(["starting web", "error: disk full", "ready", "another ERROR here", "end"], all.List.Select(row => row.Text));
        var marked = all.List[1].Pieces.Single(piece => piece.IsMark);
        Assert.Equal("error", marked.Text);
        Assert.True(marked.IsCurrent);
        Assert.Equal(1, all.CurrentRow);
        Assert.Equal("ERROR", all.List[3].Pieces.Single(piece => piece.IsMark).Text);

        var filtered = await Dispatcher.QueryAsync(Lay(filtered: true));
        Assert.Equal(["error: disk full", "another ERROR here"], filtered.List.Select(row => row.Text));

        var wrapped = await Dispatcher.QueryAsync(Lay(filtered: true, wrap: true, columns: 8));
        // Worked case: at 8 columns, "error: disk full" (16 characters) splits into "error: d" and
        // "isk full". "another ERROR here" (18 characters) splits into three pieces. Each piece
        // after the first piece of a line has IsWrapped set.
        Assert.Equal(["error: d", "isk full", "another ", "ERROR he", "re"], wrapped.List.Select(row => row.Text));
        Assert.Equal([false, true, false, true, true], wrapped.List.Select(row => row.IsWrapped));
    }
}
