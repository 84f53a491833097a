using Jalronor.Sdk.Ui.Components.Overlays;

namespace Jalronor.Sdk.Ui.Components.Tables;

/// <summary>The menu of a row was asked for, by the pointer or the keyboard.</summary>
public sealed record TableRowMenu<TItem>
{
    public required TItem Item { get; init; }

    /// <summary>Where the row is drawn among the table's rows.</summary>
    public required int Place { get; init; }

    /// <summary>Where the menu opens.</summary>
    public required PopupOrigin Origin { get; init; }

    /// <summary>The rows selected when the menu was asked for.</summary>
    public required RowSelection Selection { get; init; }
}
