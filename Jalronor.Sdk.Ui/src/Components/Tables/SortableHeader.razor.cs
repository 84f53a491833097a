/*
 * Renders a sortable table column header. A click, or Enter or Space, reports the next sort
 * through SortChanged, and a menu key or PointAsync asks for a menu through OnMenu. The aria-sort
 * value, arrow icon and multi-sort position all come from the current Sort. After the first render
 * a JS module is imported and given the button through "keep". Disposal calls "release" and
 * disposes the module, and the _disposed flag covers a disposal that arrives while the import is
 * still pending.
 */
using Jalronor.Sdk.Ui.Primitives.Icons;
using Jalronor.Sdk.Ui.Primitives.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.ComponentModel;

namespace Jalronor.Sdk.Ui.Components.Tables;

public sealed partial class SortableHeader : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Unique per instance, so a keyboard-opened menu can be placed beside this header through
    /// PopupOrigin.Beside.
    /// </summary>
    private readonly string _id = $"sortable-header-{Guid.NewGuid():N}";
    [Inject] private Keyboard Keys { get; set; } = default!;
    [Inject] private IJSRuntime Script { get; set; } = default!;
    [Parameter, EditorRequired] public required string Column { get; set; }
    [Parameter, EditorRequired] public required string Label { get; set; }
    [Parameter, EditorRequired] public required TableSort Sort { get; set; }
    [Parameter] public EventCallback<TableSort> SortChanged { get; set; }
    [Parameter] public EventCallback<Overlays.PopupOrigin> OnMenu { get; set; }
    [Parameter] public int? Width { get; set; }
    [Parameter] public EventCallback<int> OnResize { get; set; }
    /// <summary>
    /// Only the first sort column reports aria-sort, and secondary sort columns get null.
    /// </summary>
    private string? AriaSort => Sort.Columns is { Count: >= 1 } all
        && all[0].Column == Column
        ? all[0].Direction == ListSortDirection.Ascending ? "ascending" : "descending"
        : null;
    private string? Arrow => Sort.DirectionOf(Column) switch
    {
        ListSortDirection.Ascending => "general/chevronUp",
        ListSortDirection.Descending => "general/chevronDown",
        _ => null,
    };
    private ElementReference _button;
    /// <summary>
    /// A position number shows only when more than one column sorts, so a single-column sort gives
    /// null.
    /// </summary>
    private int? Position => Sort.Columns.Count switch
    {
        <= 1 => null,
        _ => Sort.PositionOf(Column)
    };
    private const string TheModule = "./_content/Jalronor.Sdk.Ui/Components/Tables/SortableHeader.razor.js";
    private IJSObjectReference? _module;
    private bool _disposed;

    public async ValueTask DisposeAsync()
    {
        // Set before the module check, so an import still awaited in OnAfterRenderAsync sees it
        // and disposes the new module itself.
        _disposed = true;
        if (_module is null)
            return;
        // A JSDisconnectedException means the browser side is gone, so it is swallowed and
        // disposal still completes.
        try
        {
            await _module.InvokeVoidAsync("release", _button);
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
            return;
        // Runs only once, on the first render, because the module is kept for the component's
        // lifetime.
        var module = await Script.InvokeAsync<IJSObjectReference>("import", TheModule);
        if (_disposed)
        {
            await module.DisposeAsync();
            return;
        }
        _module = module;
        await _module.InvokeVoidAsync("keep", _button);
    }

    private Task ClickAsync(MouseEventArgs click) => SortChanged.InvokeAsync(Sort.Next(Column, click.ShiftKey));

    /// <summary>
    /// The menu key is checked first, so a key that opens the menu never also sorts; Enter or Space
    /// with Alt, Ctrl or Meta held does nothing.
    /// </summary>
    private Task PressAsync(KeyboardEventArgs key) => Keys.OpensTheMenu(key)
        ? OnMenu.InvokeAsync(Overlays.PopupOrigin.Beside(_id))
        : key is { Key: "Enter" or " ", AltKey: false, CtrlKey: false, MetaKey: false }
            ? SortChanged.InvokeAsync(Sort.Next(Column, key.ShiftKey))
            : Task.CompletedTask;

    private Task PointAsync(MouseEventArgs click) => OnMenu.InvokeAsync(Overlays.PopupOrigin.At(click.ClientX, click.ClientY));
}
