using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Components.Tables;

/// <summary>
/// The listing half of the table: rows handed over as <see cref="TableRows{T}"/>, columns that draw
/// their own cells and can be sorted by, hidden and resized, and a selection of several rows kept by
/// their places, moved with the keyboard and the pointer.
/// </summary>
public sealed partial class DataTable<TItem>
{
    private static readonly IReadOnlySet<string> NoneHidden = new HashSet<string>(StringComparer.Ordinal);

    private TableColumns? _layout;
    private (IReadOnlyList<DataColumn>? Columns, string? Name) _laidFor;
    private RowSelection _chosen = RowSelection.None;
    private int? _rowsTold;
    private ColumnChooser? _chooser;

    /// <summary>The rows, each with its key; given, they stand in for <see cref="Items"/> and <see cref="Key"/>.</summary>
    [Parameter]
    public TableRows<TItem>? Rows { get; set; }

    /// <summary>The order the rows are in, drawn on the headers of the sortable columns.</summary>
    [Parameter]
    public TableSort? Sort { get; set; }

    /// <summary>Asked for by a header; the rows are sorted by whoever hands them over.</summary>
    [Parameter]
    public EventCallback<TableSort> SortChanged { get; set; }

    /// <summary>The order the listing opens in, which a sort cleared of every column returns to.</summary>
    [Parameter]
    public TableSort? FirstSort { get; set; }

    /// <summary>What the widths of the columns are kept under.</summary>
    [Parameter]
    public string? TableName { get; set; }

    /// <summary>The widths the columns were resized to, by their keys.</summary>
    [Parameter]
    public IReadOnlyDictionary<string, int>? Widths { get; set; }

    [Parameter]
    public EventCallback<ColumnWidth> OnResizeColumn { get; set; }

    /// <summary>The keys of the columns not drawn.</summary>
    [Parameter]
    public IReadOnlySet<string>? HiddenColumns { get; set; }

    /// <summary>Asked for from the column menu; with no listener the columns cannot be hidden.</summary>
    [Parameter]
    public EventCallback<IReadOnlySet<string>> HiddenColumnsChanged { get; set; }

    [Parameter]
    public IReadOnlyList<ElsewhereColumn> ElsewhereColumns { get; set; } = [];

    /// <summary>The rows selected, by their places; listening to <see cref="SelectionChanged"/> selects several rows.</summary>
    [Parameter]
    public RowSelection? Selection { get; set; }

    [Parameter]
    public EventCallback<RowSelection> SelectionChanged { get; set; }

    /// <summary>The menu of a row, asked for by a right click or the menu key.</summary>
    [Parameter]
    public EventCallback<TableRowMenu<TItem>> OnRowMenu { get; set; }

    /// <summary>The keys a row answers besides moving, opening and its menu.</summary>
    [Parameter]
    public IReadOnlyList<KeyShortcut> RowShortcuts { get; set; } = [];

    [Parameter]
    public EventCallback<TableRowShortcut<TItem>> OnRowShortcut { get; set; }

    /// <summary>Escape pressed with nothing for the selection to let go of.</summary>
    [Parameter]
    public EventCallback OnEscape { get; set; }

    /// <summary>How many rows the table holds, told after they are drawn, whenever it changes.</summary>
    [Parameter]
    public EventCallback<int> OnRowsDrawn { get; set; }

    [Inject]
    private Keyboard Keys { get; set; } = null!;

    [Inject]
    private TableKeyboard Moves { get; set; } = null!;

    private bool Multiple => SelectionChanged.HasDelegate;

    private bool Chooses => HiddenColumnsChanged.HasDelegate && Columns.Any(column => column is DataColumn<TItem>);

    /// <summary>The columns drawn: all but the hidden ones.</summary>
    private IReadOnlyList<DataColumn> Shown =>
        [.. Columns.Where(column => column is not DataColumn<TItem> keyed || HiddenColumns?.Contains(keyed.Key) != true)];

    private IReadOnlyList<ChooserColumn> Choosable =>
        [.. Columns.OfType<DataColumn<TItem>>().Select(column => new ChooserColumn { Key = column.Key, Label = column.Label, Hideable = column.Hideable })];

    /// <summary>The places of the rows, in the order drawn, as the selection keeps them.</summary>
    private IReadOnlyList<string> Places => [.. Enumerable.Range(0, Items?.Count ?? 0).Select(RowSelection.KeyOf)];

    private object? LeadKey => _chosen.Lead is { } lead && int.TryParse(lead, out var place) && place < (Items?.Count ?? 0)
        ? Key(Items![place])
        : null;

    protected override void OnParametersSet()
    {
        if (Rows is { } rows)
        {
            Items = rows;
            Key = item => rows.KeyOf(item);
        }

        _chosen = Selection ?? RowSelection.None;

        // Widths are laid out by key, so only a table whose every column has one is; the rest keep
        // the widths the columns were given.
        if (!ReferenceEquals(_laidFor.Columns, Columns) || _laidFor.Name != TableName)
        {
            _laidFor = (Columns, TableName);
            var keyed = Columns.OfType<DataColumn<TItem>>().ToArray();
            _layout = keyed.Length > 0 && keyed.Length == Columns.Count
                ? new TableColumns(TableName ?? Label, [.. keyed.Select(column => (column.Key, column.DefaultWidth ?? TableCell.MinimumWidth))])
                : null;
        }

        _layout?.Take(Widths);
        _layout?.Hide(HiddenColumns);
    }

    /// <summary>A row as its columns draw it, when no <see cref="Row"/> template is given.</summary>
    private RenderFragment RowOf(TItem item) => Row is not null
        ? Row(item)
        : builder =>
        {
            foreach (var column in Shown.OfType<DataColumn<TItem>>())
                builder.AddContent(0, column.Cell(item));
        };

    private RenderFragment HeaderOf(DataColumn column) => builder =>
    {
        if (column is not DataColumn<TItem> keyed)
        {
            builder.OpenComponent<TableCell>(0);
            builder.AddComponentParameter(1, nameof(TableCell.ChildContent), (RenderFragment)(label => label.AddContent(0, column.Label)));
            builder.CloseComponent();
            return;
        }

        var resizes = _layout is not null && OnResizeColumn.HasDelegate;
        if (keyed.Sortable && SortChanged.HasDelegate)
        {
            builder.OpenComponent<SortableHeader>(2);
            builder.AddComponentParameter(3, nameof(SortableHeader.Column), keyed.Key);
            builder.AddComponentParameter(4, nameof(SortableHeader.Label), keyed.Label);
            builder.AddComponentParameter(5, nameof(SortableHeader.Sort), Sort ?? FirstSort ?? TableSort.None);
            builder.AddComponentParameter(6, nameof(SortableHeader.SortChanged), EventCallback.Factory.Create<TableSort>(this, SortAsync));
            if (Chooses)
                builder.AddComponentParameter(7, nameof(SortableHeader.OnMenu), EventCallback.Factory.Create<PopupOrigin>(this, origin => AskTheColumnsAsync(origin, keyed.Key)));
            builder.AddComponentParameter(8, nameof(SortableHeader.Width), _layout?.WidthOf(keyed.Key));
            if (resizes)
                builder.AddComponentParameter(9, nameof(SortableHeader.OnResize), EventCallback.Factory.Create<int>(this, width => ResizeAsync(keyed.Key, width)));
            builder.SetKey(keyed.Key);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<TableCell>(10);
        builder.AddComponentParameter(11, nameof(TableCell.Column), keyed.Label);
        builder.AddComponentParameter(12, nameof(TableCell.Width), _layout?.WidthOf(keyed.Key));
        if (resizes)
            builder.AddComponentParameter(13, nameof(TableCell.OnResize), EventCallback.Factory.Create<int>(this, width => ResizeAsync(keyed.Key, width)));
        if (Chooses)
            builder.AddComponentParameter(14, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, pointer => AskTheColumnsAsync(PopupOrigin.At(pointer.ClientX, pointer.ClientY), keyed.Key)));
        builder.AddComponentParameter(15, nameof(TableCell.ChildContent), (RenderFragment)(label => label.AddContent(0, keyed.Label)));
        builder.SetKey(keyed.Key);
        builder.CloseComponent();
    };

    /// <summary>A sort cleared of every column returns to the sort the listing opens in.</summary>
    private Task SortAsync(TableSort sort) =>
        SortChanged.InvokeAsync(sort.Columns.Count == 0 && FirstSort is { } first ? first : sort);

    private Task ResizeAsync(string column, int width) => OnResizeColumn.InvokeAsync(_layout!.Resized(column, width));

    private Task AskTheColumnsAsync(PopupOrigin origin, string column) =>
        _chooser?.OpenAsync(origin, column) ?? Task.CompletedTask;

    private int PlaceOf(TItem item) => Rows?.IndexOf(Rows.KeyOf(item)) ?? IndexOfItem(item);

    private int IndexOfItem(TItem item)
    {
        var items = Items ?? [];
        for (var place = 0; place < items.Count; place++)
            if (Equals(Key(items[place]), Key(item))) return place;
        return -1;
    }

    private bool Chosen(TItem item) => PlaceOf(item) is var place and >= 0 && _chosen.Contains(place);

    /// <summary>The pointer's handlers of a row, under the selection of several rows.</summary>
    private void Choosing(Dictionary<string, object?> attributes, TItem item)
    {
        attributes["onclick"] = EventCallback.Factory.Create<MouseEventArgs>(this, click => ClickTheRowAsync(item, click));
        if (Opens)
            attributes["ondblclick"] = EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpen.InvokeAsync(item));
        if (OnRowMenu.HasDelegate)
            attributes["oncontextmenu"] = EventCallback.Factory.Create<MouseEventArgs>(this, pointer => AskTheMenuAsync(item, PopupOrigin.At(pointer.ClientX, pointer.ClientY)));
    }

    private Task ClickTheRowAsync(TItem item, MouseEventArgs click) =>
        PlaceOf(item) is var place and >= 0
            ? ChooseAsync(Moves.Clicked(_chosen, RowSelection.KeyOf(place), click, Places))
            : Task.CompletedTask;

    /// <summary>A row's menu acts on the selection it is part of, or selects the row alone first.</summary>
    private async Task AskTheMenuAsync(TItem item, PopupOrigin origin)
    {
        var place = PlaceOf(item);
        if (place < 0) return;

        if (!_chosen.Contains(place))
            await ChooseAsync(RowSelection.Of(place));

        await OnRowMenu.InvokeAsync(new() { Item = item, Place = place, Origin = origin, Selection = _chosen });
    }

    /// <summary>The keys of the grid under the selection of several rows: the row shortcuts, the menu key, Enter, the moves, Escape.</summary>
    private async Task PressTheGridAsync(KeyboardEventArgs key)
    {
        if (!Multiple || Disabled || Items is not { } items) return;

        var lead = _chosen.Lead is { } at && int.TryParse(at, out var place) && place < items.Count ? place : -1;
        if (lead >= 0 && RowShortcuts.FirstOrDefault(shortcut => Keys.Presses(shortcut, key)) is { } pressed)
        {
            await OnRowShortcut.InvokeAsync(new() { Item = items[lead], Place = lead, Shortcut = pressed, Selection = _chosen });
            return;
        }

        if (lead >= 0 && Keys.OpensTheMenu(key))
        {
            await AskTheMenuAsync(items[lead], PopupOrigin.Beside(RowId(items[lead])));
            return;
        }

        if (lead >= 0 && key is { Key: "Enter", ShiftKey: false, CtrlKey: false, MetaKey: false, AltKey: false } && Opens)
        {
            await OnOpen.InvokeAsync(items[lead]);
            return;
        }

        if (Moves.Pressed(_chosen, key, Places) is { } next)
        {
            await ChooseAsync(next);
            if (LeadKey is { } moved && _module is not null)
                await _module.InvokeVoidAsync("focus", _grid, RowIdOf(moved));
            return;
        }

        if (key.Key == "Escape")
            await OnEscape.InvokeAsync();
    }

    private Task ChooseAsync(RowSelection selection)
    {
        _chosen = selection;
        return SelectionChanged.InvokeAsync(selection);
    }

    private Task TellTheRowsDrawnAsync()
    {
        if (Items is not { } items || items.Count == _rowsTold) return Task.CompletedTask;

        _rowsTold = items.Count;
        return OnRowsDrawn.InvokeAsync(items.Count);
    }
}
