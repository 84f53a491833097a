/*
 * Turns mouse clicks and key presses over an ordered list of shown row keys into a new
 * RowSelection. RowSelection builds the selection, and the injected Keyboard recognises the
 * select-all and toggle chords. Clicked always returns a selection, while Pressed returns null
 * when the key leaves the selection alone. The int overloads stand in keys for places 0 to
 * count-1.
 */
using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Ui.Components.Tables;

public sealed class TableKeyboard
{
    private readonly Keyboard _keys;

    public TableKeyboard(Keyboard keys)
    {
        ArgumentNullException.ThrowIfNull(keys);
        _keys = keys;
    }

    public RowSelection Clicked(RowSelection selection, string key, MouseEventArgs click, IReadOnlyList<string> shown)
    {
        ArgumentNullException.ThrowIfNull(selection);
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(click);
        ArgumentNullException.ThrowIfNull(shown);
        // Shift extends the selection to this row, a toggle chord toggles it, and a plain click
        // selects only this row.
        return click.ShiftKey ? selection.ExtendedTo(key, shown) : _keys.Toggles(click) ? selection.Toggled(key) : RowSelection.Of(key);
    }

    public RowSelection? Pressed(RowSelection selection, KeyboardEventArgs key, IReadOnlyList<string> shown)
    {
        ArgumentNullException.ThrowIfNull(selection);
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(shown);
        // With no rows there is nothing to move to, so shown[0] and a last of -1 are never used.
        if (shown.Count == 0)
            return null;
        // Checked before the modifier filter, so a select-all chord holding Ctrl, Meta or Alt
        // still works if Keyboard accepts it.
        if (_keys.SelectsAll(key))
            return selection.All(shown);
        var lead = selection.Lead;
        // A lead missing from shown gives -1, the same as having no lead.
        var position = lead is null ? -1 : IndexOf(shown, lead);
        var last = shown.Count - 1;
        if (key is { CtrlKey: true } or { MetaKey: true } or { AltKey: true })
            return null;
        switch (key.Key)
        {
            case "Escape":
                // Escape only collapses a selection of two or more rows.
                return selection.Keys.Count > 1 ? selection.Collapsed() : null;
            case " " when !key.ShiftKey:
                return position < 0 ? RowSelection.Of(shown[0]) : selection.Toggled(shown[position]);
        }
        // With five rows: no lead makes ArrowUp go to 4, and a lead at 4 makes ArrowDown stay at
        // 4.
        int? index = key.Key switch
        {
            "ArrowDown" => position < 0 ? 0 : Math.Min(position + 1, last),
            "ArrowUp" => position < 0 ? last : Math.Max(position - 1, 0),
            "Home" => 0,
            "End" => last,
            _ => null
        };
        return index is null
            ? null
            : key.ShiftKey ? selection.ExtendedTo(shown[index.Value], shown) : RowSelection.Of(shown[index.Value]);
    }

    /// <summary>A click on the row at <paramref name="place"/> of <paramref name="count"/> rows kept by their places.</summary>
    public RowSelection Clicked(RowSelection selection, int place, MouseEventArgs click, int count) => Clicked(selection, RowSelection.KeyOf(place), click, PlacesOf(count));

    /// <summary>A key pressed over <paramref name="count"/> rows kept by their places.</summary>
    public RowSelection? Pressed(RowSelection selection, KeyboardEventArgs key, int count) => Pressed(selection, key, PlacesOf(count));

    private static IReadOnlyList<string> PlacesOf(int count) => [.. Enumerable.Range(0, count).Select(RowSelection.KeyOf)];

    /// <summary>
    /// This is an ordinal linear search that returns the first match, or -1 if there is none.
    /// </summary>
    private static int IndexOf(IReadOnlyList<string> keys, string key)
    {
        for (var index = 0; index < keys.Count; index++)
            if (string.Equals(keys[index], key, StringComparison.Ordinal))
                return index;
        return -1;
    }
}
