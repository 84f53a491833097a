namespace Jalronor.Sdk.Ui.Components.Tables;

/// <summary>One of a table's row shortcuts was pressed on a row.</summary>
public sealed record TableRowShortcut<TItem>
{
    public required TItem Item { get; init; }

    /// <summary>Where the row is drawn among the table's rows.</summary>
    public required int Place { get; init; }

    /// <summary>The shortcut pressed, the very instance the table was given.</summary>
    public required KeyShortcut Shortcut { get; init; }

    /// <summary>The rows selected when it was pressed.</summary>
    public required RowSelection Selection { get; init; }
}
