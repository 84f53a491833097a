using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Components.Tables;

/// <summary>
/// A column that draws its own cell of each row, so a table of them needs no row template; it can
/// be sorted by, hidden and resized, by its key.
/// </summary>
public sealed record DataColumn<TItem> : DataColumn
{
    /// <summary>What the column is known by in a sort, among the hidden columns and the widths kept.</summary>
    public required string Key { get; init; }

    /// <summary>Whether its header sorts the table.</summary>
    public bool Sortable { get; init; }

    /// <summary>Whether the user may hide it.</summary>
    public bool Hideable { get; init; } = true;

    /// <summary>How wide the column opens, in pixels, until it is resized.</summary>
    public int? DefaultWidth { get; init; }

    /// <summary>The cell the column draws of a row.</summary>
    public required RenderFragment<TItem> Cell { get; init; }
}
