using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Primitives.Tables;

/// <summary>
/// A table cell that the person resizes by the edge of it, or does not.
/// </summary>
public sealed partial class TableCell : IAsyncDisposable
{
    /// <summary>The narrowest a column gets.</summary>
    public const int MinimumWidth = 60;

    /// <summary>The widest a column may be, so one does not swallow the row.</summary>
    public const int MaximumWidth = 1200;

    /// <summary>How much an arrow key moves a column.</summary>
    public const int WidthStep = 16;

    /// <summary>The module the edge of a resizable cell asks for.</summary>
    private const string TheModule = "./_content/Jalronor.Sdk.Ui/Primitives/Tables/TableCell.razor.js";

    private ElementReference _grip;
    private IJSObjectReference? _module;
    private DotNetObjectReference<TableCell>? _self;

    /// <summary>What it was keeping the last time one was kept, to let go of instead.</summary>
    private ElementReference? _kept;

    /// <summary>More classes for the cell.</summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>How wide it asks to be, in pixels, or nothing that it asks for one at all.</summary>
    [Parameter]
    public int? Width { get; set; }

    /// <summary>Which of the columns this is the head of, so that what is read out names it.</summary>
    [Parameter]
    public string? Column { get; set; }

    /// <summary>Tells the table a column was dragged to a width.</summary>
    [Parameter]
    public EventCallback<int> OnResize { get; set; }

    /// <summary>What is in the cell.</summary>
    /// <remarks>
    /// A resizable cell wraps the content in a span of its own, beside the grip.
    /// </remarks>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>Anything a span accepts, which the markup spreads onto whatever is drawn.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>Whether the row is the head of a table, and so decides what a role says.</summary>
    [CascadingParameter(Name = TableRow.HeaderOfTheRow)]
    private bool Header { get; set; }

    /// <summary>Who speaks for the screen reader in the place.</summary>
    [Inject]
    private IStringLocalizer<TableCell> Text { get; set; } = default!;

    /// <summary>What JavaScript is called through.</summary>
    [Inject]
    private IJSRuntime Script { get; set; } = default!;

    /// <summary>What the cell says it is, by the row it is in.</summary>
    private string Role => Header ? "columnheader" : "gridcell";

    private string Classes =>
        string.Join(' ',
        new[]
        {
            "table-cell",
            Header ? "table-cell-header" : null,
            Class,
        }
        .Where(each => !string.IsNullOrWhiteSpace(each)));

    /// <summary>Called by the module, when a drag is done, with the width it left.</summary>
    [JSInvokable("Dragged")]
    public Task DraggedAsync(int width) => ResizeAsync(width);

    /// <summary>Lets the module go of the grip.</summary>
    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_module is not null)
            {
                if (_kept is { } kept)
                {
                    await _module.InvokeVoidAsync("release", kept);
                }

                await _module.DisposeAsync();
            }
        }
        catch (JSDisconnectedException)
        {
            // A cell that goes with the render of the screen has nowhere left to
            // release a module from, and an error then is noise about nothing.
        }
        finally
        {
            // Even when the page is gone and releasing is not possible, because the
            // runtime holds the reference anyway and this is what lets it drop it.
            _self?.Dispose();
        }
    }

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // A role written here is the generated one written twice, which the
        // renderer would take the use of one of two over the other about, or
        // take the use of the one the cell wrote on hearing of itself from.
        var role = AdditionalAttributes?.Keys
            .FirstOrDefault(attribute => string.Equals(
                attribute,
                "role",
                StringComparison.OrdinalIgnoreCase));
        // Matched without regard to case, so "Role" and "ROLE" are refused as well.
        if (role is not null)
        {
            throw new InvalidOperationException(
                $"A cell of a table was given the attribute '{role}', which it " +
                $"writes itself from the parameter Header of its {nameof(TableRow)}.");
        }
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The grip is handed to the module only when the element drawn is not
        // the one it already holds, and the one it held is released first.
        var drawn = Resizable ? (ElementReference?)_grip : null;
        // Two nulls compare equal here too, so a cell that stays not resizable never imports the
        // module.
        if (drawn?.Id == _kept?.Id)
        {
            return;
        }

        // The new element is recorded before any await, so a render that lands during the import
        // compares against it and does not hand it over twice.
        var gone = _kept;
        _kept = drawn;

        // Imported lazily and once; a cell that is never resizable never loads the module.
        _module ??= await Script.InvokeAsync<IJSObjectReference>("import", TheModule);
        // The old grip is released before the new one is kept, so the module never holds two grips
        // for one cell.
        if (gone is not null)
        {
            await _module.InvokeVoidAsync("release", gone);
        }

        if (drawn is { } kept)
        {
            // Held rather than handed over each time there is a grip, so its
            // handlers are one and the same to let go of. A module holding the
            // grip keeps this alive too, which `DisposeAsync` is what lets go.
            _self ??= DotNetObjectReference.Create(this);

            // The bounds a drag is clamped inside travel with the element.
            await _module.InvokeVoidAsync(
                "keep",
                kept,
                _self,
                MinimumWidth,
                MaximumWidth);
        }
    }

    private Task PressAsync(KeyboardEventArgs key)
    {
        // Resizing by key needs a known width and Alt held; plain arrows are left for moving
        // through the table.
        if (Width is not { } width || !key.AltKey)
        {
            return Task.CompletedTask;
        }

        var step = key.Key switch
        {
            "ArrowLeft" => -WidthStep,
            "ArrowRight" => WidthStep,
            _ => (int?)null,
        };
        // A step that the clamp would undo is dropped, so a column at 60 pressed left raises no
        // resize at all.
        if (step is not { } by || Math.Clamp(width + by, MinimumWidth, MaximumWidth) == width)
        {
            return Task.CompletedTask;
        }

        // At 1190 with Alt and ArrowRight, 1206 is asked for and ResizeAsync clamps it to 1200.
        return ResizeAsync(width + by);
    }

    private async Task FitAsync()
    {
        // Double-click can come before the first render's import finishes, so it imports on its
        // own.
        _module ??= await Script.InvokeAsync<IJSObjectReference>("import", TheModule);

        // Nothing is resized unless the module measures a width.
        var width = await _module.InvokeAsync<int>("fit", _grip);
        // Zero or a negative width means nothing was measured, so the column keeps its width.
        if (width > 0)
        {
            await ResizeAsync(width);
        }
    }

    /// <summary>
    /// Every path to the table, drag, key or fit, passes through this clamp, so OnResize only ever
    /// sees 60 to 1200.
    /// </summary>
    private Task ResizeAsync(int width) =>
        OnResize.InvokeAsync(Math.Clamp(width, MinimumWidth, MaximumWidth));
}
