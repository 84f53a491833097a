/*
 * Tests the table parts. SortableHeader turns clicks into a new TableSort; a shift-click adds a
 * tie-breaker column, and TableSort.Order applies the columns in turn through a caller's comparer.
 * DataTable is driven by keys in two modes. With Items and Selected, the arrows move a single
 * selection. With TableRows and a RowSelection, shift extends the selection, a shortcut fires with
 * it, and Escape narrows it. Each component is controlled, so the tests feed the reported value
 * back before the next step.
 */
using System.ComponentModel;
using Bunit;
using Jalronor.Sdk.Ui.Components.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Ui.Tests;

public sealed class TableTests : KitContext
{
    sealed record Pod(string Name, int Restarts);

    /// <summary>
    /// Two pods share a restart count of 2, so sorting by restarts alone leaves a tie for the name
    /// column to break.
    /// </summary>
    static readonly Pod[] Pods = [new("web", 2), new("db", 0), new("cache", 2)];

    [Fact]
    public void Header_clicks_cycle_the_sort_and_shift_adds_a_tie_breaker()
    {
        var sort = TableSort.None;
        // Renders a fresh header on each call so it always receives the sort that the last click
        // stored.
        IRenderedComponent<SortableHeader> Header(string column) => Render<SortableHeader>(p => p
            .Add(h => h.Column, column).Add(h => h.Label, column).Add(h => h.Sort, sort)
            .Add(h => h.SortChanged, next => sort = next));

        // A plain click on an unsorted column sorts it ascending.
        Header("restarts").Find("button").Click();
        Assert.Equal(ListSortDirection.Ascending, sort.DirectionOf("restarts"));
        // Shift-click on a new column appends it behind restarts, ascending.
        Header("name").Find("button").Click(new MouseEventArgs { ShiftKey = true });
        // Shift-click on a column already sorted flips it to descending and keeps its place as the
        // first key.
        Header("restarts").Find("button").Click(new MouseEventArgs { ShiftKey = true });
        Assert.Equal(["restarts", "name"], sort.Columns.Select(c => c.Column));
        Assert.Equal(ListSortDirection.Descending, sort.DirectionOf("restarts"));
        Assert.Equal("descending", Header("restarts").Find(".sortable-header").GetAttribute("aria-sort"));
        // Only the first sort column carries aria-sort; the tie-breaker name column has none.
        Assert.Null(Header("name").Find(".sortable-header").GetAttribute("aria-sort"));

        var ordered = sort.Order(Pods, (column, a, b) => column == "name"
            ? string.CompareOrdinal(a.Name, b.Name)
            : a.Restarts.CompareTo(b.Restarts));
        // Restarts descending gives web and cache, both with 2, then db with 0. The tie is broken
        // by name ascending, with an ordinal compare putting cache before web.
        Assert.Equal(["cache", "web", "db"], ordered.Select(p => p.Name));

        // A plain click on a descending column ends the cycle ascending, descending, none. Because
        // it is not shift-clicked, the name tie-breaker goes with it.
        Header("restarts").Find("button").Click();
        Assert.Empty(sort.Columns);
    }

    [Fact]
    public async Task Arrow_keys_move_the_selection_and_stop_at_the_last_row()
    {
        Pod? selected = Pods[0];
        var table = Render<DataTable<Pod>>(p => p
            .Add(t => t.Label, "Pods").Add(t => t.Columns, [new DataColumn { Label = "Name" }])
            .Add(t => t.Items, Pods).Add(t => t.Key, pod => pod.Name)
            .Add(t => t.Row, pod => (RenderFragment)(b => b.AddContent(0, pod.Name)))
            .Add(t => t.Selected, selected).Add(t => t.SelectedChanged, pod => selected = pod));
        var rows = table.FindAll(".data-table-item");
        Assert.Equal("true", rows[0].GetAttribute("aria-selected"));
        // The selected row is the one in the tab order.
        Assert.Equal("0", rows[0].GetAttribute("tabindex"));

        async Task Press(string key)
        {
            // Finds the element id of the row that holds the current selection, since PressedAsync
            // takes a row id and a key.
            var row = table.FindAll(".data-table-item")[Array.IndexOf(Pods, selected)].Id!;
            await table.Instance.PressedAsync(row, key);
            // Feeds the new selection back so the next press starts from it.
            table.Render(p => p.Add(t => t.Selected, selected));
        }

        await Press("ArrowDown");
        Assert.Equal("db", selected!.Name);
        await Press("ArrowDown");
        // The second ArrowDown is on the last row, cache, so the selection stays there.
        await Press("ArrowDown");
        Assert.Equal("cache", selected!.Name);
        await Press("ArrowUp");
        Assert.Equal("db", selected!.Name);
        Assert.Equal("true", table.FindAll(".data-table-item")[1].GetAttribute("aria-selected"));
    }

    [Fact]
    public void Listed_rows_select_several_with_shift_and_a_shortcut_acts_on_the_selection()
    {
        // The key selector lets a selection follow rows by name when the list changes.
        var rows = TableRows<Pod>.Of(Pods, pod => pod.Name);
        var selection = RowSelection.Of(0);
        TableRowShortcut<Pod>? pressed = null;
        var delete = new KeyShortcut { Key = "Delete" };
        var table = Render<DataTable<Pod>>(p => p
            .Add(t => t.Label, "Pods").Add(t => t.Rows, rows)
            .Add(t => t.Columns, [
                new DataColumn<Pod> { Key = "name", Label = "Name", Cell = pod => b => b.AddContent(0, pod.Name) },
                new DataColumn<Pod> { Key = "restarts", Label = "Restarts", Cell = pod => b => b.AddContent(0, pod.Restarts) }])
            .Add(t => t.HiddenColumns, new HashSet<string> { "restarts" })
            .Add(t => t.Selection, selection).Add(t => t.SelectionChanged, next => selection = next)
            .Add(t => t.RowShortcuts, [delete]).Add(t => t.OnRowShortcut, shortcut => pressed = shortcut));
        Assert.Equal("webdbcache", string.Concat(table.FindAll(".data-table-item").Select(row => row.TextContent.Trim())));

        // Shift with ArrowDown from row 0 extends the selection to row 1 instead of moving it.
        table.Find("[role=grid]").KeyDown(new KeyboardEventArgs { Key = "ArrowDown", ShiftKey = true });
        Assert.Equal([0, 1], selection.Indexes);
        // The new selection has to be passed back before the rows show it.
        table.Render(p => p.Add(t => t.Selection, selection));
        Assert.Equal(["true", "true", "false"], table.FindAll(".data-table-item").Select(row => row.GetAttribute("aria-selected")));

        table.Find("[role=grid]").KeyDown(new KeyboardEventArgs { Key = "Delete" });
        Assert.Same(delete, pressed!.Shortcut);
        // The shortcut receives the whole selection, both rows, and not only the focused row.
        Assert.Equal(2, pressed.Selection.Count);

        table.Find("[role=grid]").KeyDown(new KeyboardEventArgs { Key = "Escape" });
        // Escape reduces the selection to the row the shift move reached.
        Assert.Equal([1], selection.Indexes);
        // With web removed, db moves from index 1 to 0; Following maps the selection by key onto
        // the new rows.
        Assert.Equal([0], selection.Following(rows, TableRows<Pod>.Of(Pods[1..], pod => pod.Name)).Indexes);
    }
}
