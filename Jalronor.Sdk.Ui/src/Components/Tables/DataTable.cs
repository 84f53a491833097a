using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Microsoft.JSInterop;
using System.Globalization;
using System.Text;

namespace Jalronor.Sdk.Ui.Components.Tables;

/// <summary>Grid of items with optional row selection and actuation, navigable by keyboard and mouse.</summary>
public sealed partial class DataTable<TItem> : ComponentBase, IAsyncDisposable
{
    private const string TheModule = "./_content/Jalronor.Sdk.Ui/Components/Tables/DataTable.razor.js";
    private readonly string _id = $"data-table-{Guid.NewGuid():N}";

    private ElementReference _grid;
    private IStringLocalizer? _text;
    private IJSObjectReference? _module;
    private DotNetObjectReference<DataTable<TItem>>? _self;
    private object? _stop, _focus, _focusFrom;
    private bool _disposed;

    /// <summary>Columns of the grid and the header row above it.</summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<DataColumn> Columns { get; set; }

    /// <summary>
    /// Data to render. <see langword="null"/> means loading and draws the reserved rows; an
    /// empty sequence draws the notice given by <see cref="Empty"/>.
    /// </summary>
    [Parameter]
    public IReadOnlyList<TItem>? Items { get; set; }
    /// <summary>
    /// Minimum rows drawn, as placeholders while loading and as fillers after fewer items, so the
    /// grid keeps its height. Defaults to 3.
    /// </summary>
    [Parameter]
    public int ReservedRows { get; set; } = 3;
    /// <summary>Stable, unique key of each item, used for the row's DOM id and render key.</summary>
    [Parameter, EditorRequired]
    public required Func<TItem, object> Key { get; set; }
    /// <summary>Body of each row, one cell per column.</summary>
    [Parameter, EditorRequired]
    public required RenderFragment<TItem> Row { get; set; }
    /// <summary>Accessible name of the grid; also worded into the toolbar's label.</summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }
    /// <summary>Copy drawn when <see cref="Items"/> is empty.</summary>
    [Parameter]
    public string? Empty { get; set; }
    /// <summary>Name of an optional icon drawn in the empty notice before <see cref="Empty"/>.</summary>
    [Parameter]
    public string? EmptyIcon { get; set; }
    /// <summary>Actions above the grid, kept outside it so the reading order starts at the first row.</summary>
    [Parameter]
    public RenderFragment? Toolbar { get; set; }

    /// <summary>The current row. Set it and listen to <see cref="SelectedChanged"/> to select.</summary>
    [Parameter]
    public TItem? Selected { get; set; }

    /// <summary>
    /// Row selection; setting <see cref="Selected"/> from it completes the selecting mode and its
    /// arrow keys. Combining it with <see cref="OnOpen"/> makes <c>Enter</c> open.
    /// </summary>
    [Parameter]
    public EventCallback<TItem?> SelectedChanged { get; set; }

    /// <summary>Actuates a row, from <c>Enter</c> or a double click under selecting and from a click, <c>Enter</c> or <c>Space</c> in the plain mode.</summary>
    [Parameter]
    public EventCallback<TItem> OnOpen { get; set; }

    /// <summary>Draws it faded, not interactive, without tab stops. Assistive technology learns of the condition through <c>aria-disabled</c>.</summary>
    [Parameter]
    public bool Disabled { get; set; }

    [Inject]
    private IStringLocalizerFactory Localizers { get; set; } = null!;

    [Inject]
    private IJSRuntime Script { get; set; } = null!;

    private bool Selects => SelectedChanged.HasDelegate;
    private bool Opens => OnOpen.HasDelegate;

    private object? SelectedKey => Selected is { } item ? Key(item) : null;

    // Column widths as an inline custom property; a column without a width shares the rest evenly.
    private string ColumnsStyle => _layout?.Style ?? "--table-columns: "
        + string.Join(' ', Shown.Select(column => column.Width ?? "minmax(0, 1fr)"));

    /// <summary>Keys the script forwards to the component; none when disabled or when no interaction is offered.</summary>
    private string? KeysAnswered => Disabled || Multiple ? null : (Selects, Opens) switch
    {
        (true, true) => "ArrowDown ArrowUp Enter",
        (true, false) => "ArrowDown ArrowUp",
        (false, true) => "ArrowDown ArrowUp Enter Space",
        _ => null
    };

    /// <summary>Under selecting a double click adds actuation; a lone click hands the whole reaction to the component.</summary>
    private string? ClicksAnswered => Disabled || Multiple ? null : (Selects, Opens) switch
    {
        (true, true) => "click dblclick",
        (true, _) or (_, true) => "click",
        _ => null
    };

    /// <summary>Scoped rules that end-align the header and cells of numeric columns.</summary>
    private string? Aligned
    {
        get
        {
            var style = new StringBuilder();
            for (var index = 0; index < Shown.Count; index++)
            {
                if (!Shown[index].Numeric) continue;
                style.Append(CultureInfo.InvariantCulture, $"#{_id} > .table-header > :nth-child({index + 1}), ")
                     .Append(CultureInfo.InvariantCulture, $"#{_id} > .data-table-item > :nth-child({index + 1}) ")
                     .Append("{ text-align: end; } ");
            }
            return style.Length is 0 ? null : style.ToString().TrimEnd();
        }
    }

    /// <summary>
    /// Hands the keyboard focus to the row of <paramref name="item"/>; outside selecting that row
    /// also becomes the tab stop. Nothing happens when disabled, when no interaction is offered or
    /// when the row is not drawn.
    /// </summary>
    public async Task FocusAsync(TItem item)
    {
        var key = Key(item);
        _focus = null;
        if (Disabled || (!Selects && !Opens) || _module is null || !Drawn(key)) return;

        if (!Selects)
            await InvokeAsync(() => { _stop = key; StateHasChanged(); });

        await _module.InvokeVoidAsync("focus", _grid, RowId(item));
    }

    [JSInvokable("Pressed")]
    public Task PressedAsync(string row, string key) => InvokeAsync(() =>
    {
        if (Disabled || ItemOf(row) is not (true, var item)) return Task.CompletedTask;
        return PressAsync(key, item);
    });

    [JSInvokable("Clicked")]
    public Task ClickedAsync(string row) => InvokeAsync(() =>
    {
        if (Disabled || ItemOf(row) is not (true, var item)) return Task.CompletedTask;
        _focus = null;

        if (Selects) return SelectAsync(item);
        if (!Opens) return Task.CompletedTask;

        _stop = Key(item);
        StateHasChanged();
        return OnOpen.InvokeAsync(item);
    });

    [JSInvokable("DoubleClicked")]
    public Task DoubleClickedAsync(string row) => InvokeAsync(() =>
    {
        if (Disabled || !Selects || !Opens || ItemOf(row) is not (true, var item))
            return Task.CompletedTask;

        return OnOpen.InvokeAsync(item);
    });

    public async ValueTask DisposeAsync()
    {
        _disposed = true;

        // Guarded against a connection abort returning the circuit as JSDisconnectedException.
        if (_module is not null)
        {
            try
            {
                await _module.InvokeVoidAsync("release", _grid);
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException) { }
        }

        _self?.Dispose();
    }

    protected override void OnInitialized()
    {
        var kind = typeof(DataTable<>);
        _text = Localizers.Create(kind.Namespace + ".DataTable", kind.Assembly.GetName().Name!);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_disposed) return;

        await TellTheRowsDrawnAsync();

        if (firstRender)
        {
            var module = await Script.InvokeAsync<IJSObjectReference>("import", TheModule);

            // Disposed while the module was loading, so the module is let go here.
            if (_disposed)
            {
                await LetGoAsync(module);
                return;
            }

            _module = module;
            _self = DotNetObjectReference.Create(this);
            await _module.InvokeVoidAsync("keep", _grid, _self);
        }

        // A pending focus waits until the selection reaches its row.
        if (_focus is not { } key || _module is null) return;

        if (Disabled)
        {
            _focus = null;
            return;
        }

        if (Selects && !Equals(SelectedKey, key))
        {
            if (!Equals(SelectedKey, _focusFrom)) _focus = null;
            return;
        }

        _focus = null;
        if (Equals(key, StopKey) && Drawn(key))
            await _module.InvokeVoidAsync("focus", _grid, RowIdOf(key));
    }

    private static async Task LetGoAsync(IJSObjectReference module)
    {
        try
        {
            await module.DisposeAsync();
        }
        catch (JSDisconnectedException) { }
    }

    private bool IsSelected(TItem item) => Multiple ? Chosen(item) : Selects && Equals(Key(item), SelectedKey);

    private bool Drawn(object key) => Items?.Any(item => Equals(Key(item), key)) is true;

    /// <summary>Resolves a row id back to its item.</summary>
    private (bool Found, TItem Item) ItemOf(string row)
    {
        foreach (var item in Items ?? [])
            if (RowId(item) == row) return (true, item);

        return (false, default!);
    }

    private string RowId(TItem item) => RowIdOf(Key(item));
    private string RowIdOf(object key) => $"{_id}-{ElementName.Of(Convert.ToString(key, CultureInfo.InvariantCulture) ?? string.Empty)}";

    /// <summary>
    /// Where the grid holds the tab stop. Under selecting it is on the selected row; otherwise on
    /// the last row the keyboard or a click reached; failing those, on the first row.
    /// </summary>
    private object? StopKey
    {
        get
        {
            var at = Multiple ? LeadKey : Selects ? SelectedKey : _stop;
            if (at is not null && Drawn(at)) return at;

            return Items is { Count: >= 1 } drawn ? Key(drawn[0]) : null;
        }
    }

    private Dictionary<string, object?> AttributesOf(TItem item)
    {
        var attributes = new Dictionary<string, object?>(StringComparer.Ordinal) { ["id"] = RowId(item) };

        if (!Disabled && (Selects || Opens || Multiple))
            attributes["tabindex"] = Equals(Key(item), StopKey) ? "0" : "-1";

        if (!Disabled && Multiple)
            Choosing(attributes, item);

        return attributes;
    }

    private Task SelectAsync(TItem item)
        => Equals(Key(item), SelectedKey) ? Task.CompletedTask : SelectedChanged.InvokeAsync(item);

    private Task PressAsync(string key, TItem item) => key switch
    {
        "Enter" when Opens => OnOpen.InvokeAsync(item),
        "Space" when Opens && !Selects => OnOpen.InvokeAsync(item),

        "ArrowDown" when Selects || Opens => MoveAsync(item, 1),
        "ArrowUp" when Selects || Opens => MoveAsync(item, -1),

        _ => Task.CompletedTask
    };

    /// <summary>
    /// Moves <paramref name="step"/> rows from the row of <paramref name="item"/>. Under selecting
    /// with no selection among the drawn rows, the pressed row itself is selected.
    /// </summary>
    private async Task MoveAsync(TItem item, int step)
    {
        var items = Items ?? [];
        var current = 0;
        while (current < items.Count && !Equals(Key(items[current]), Key(item))) current++;

        var lost = Selects && (SelectedKey is not { } selected || !Drawn(selected));
        var target = current == items.Count || lost
            ? item
            : items[Math.Clamp(current + step, 0, items.Count - 1)];
        var key = Key(target);

        if (!Selects)
        {
            _focus = _stop = key;
            StateHasChanged();
            return;
        }

        if (Equals(key, SelectedKey))
        {
            _focus = null;
            if (!Equals(key, Key(item)) && _module is not null)
                await _module.InvokeVoidAsync("focus", _grid, RowIdOf(key));
            return;
        }

        _focus = key;
        _focusFrom = SelectedKey;
        await SelectedChanged.InvokeAsync(target);

        // Still pending means the value handler left the selection where it was.
        if (Equals(_focus, key) && !Equals(SelectedKey, key)) _focus = null;
    }
}
