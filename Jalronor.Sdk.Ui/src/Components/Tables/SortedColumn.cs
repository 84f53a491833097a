using System.ComponentModel;

namespace Jalronor.Sdk.Ui.Components.Tables;

/// <summary>A column the table is ordered by, and which way.</summary>
public sealed record SortedColumn
{
    /// <summary>The column.</summary>
    public required string Column { get; init; }

    /// <summary>The order.</summary>
    public required ListSortDirection Direction { get; init; }
}
