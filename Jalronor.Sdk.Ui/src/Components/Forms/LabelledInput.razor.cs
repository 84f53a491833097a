using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Components.Forms;

/// <summary>
/// Pairs a label with the control it describes.
/// </summary>
public sealed partial class LabelledInput : ComponentBase, IAsyncDisposable
{
    const string TheModule = "./_content/Jalronor.Sdk.Ui/Components/Forms/LabelledInput.razor.js";

    ElementReference _label;
    IJSObjectReference? _module;

    bool _disposed;

    [Parameter, EditorRequired]
    public required string Label { get; set; }

    [Parameter]
    public string? For { get; set; }

    [Parameter]
    public bool Indented { get; set; }

    [Parameter]
    public bool Fill { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [CascadingParameter]
    FieldGroup? Group { get; set; }

    string Classes
        => string.Join(' ', new[] { "labelled-input", PairModifier, Fill ? "labelled-input-fill" : null }.OfType<string>());

    [Inject]
    IJSRuntime Script { get; set; } = null!;

    public async ValueTask DisposeAsync()
    {
        // Withdraw this input's claim from the group before anything else, so the group stops
        // counting it even if the module teardown below throws or never finishes.
        Group?.Hold(this, false);

        // Set before any await, so an OnAfterRenderAsync still waiting on the import sees that the
        // component is gone.
        _disposed = true;

        if (_module is null)
            return;

        try
        {
            // Detach runs before the module is disposed, because it needs the live module.
            // JSDisconnectedException means the circuit has already closed, and there is nothing
            // left to clean up.
            await _module.InvokeVoidAsync("detach", args: new object[] { _label });
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
        }
    }

    protected override void OnParametersSet()
    {
        // Reported on every parameter set, so the group follows changes to Fill.
        Group?.Hold(this, Fill);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The script is loaded only once, and only when the label points at a control through For.
        if (!firstRender || For is null)
            return;

        try
        {
            _module = await Script.InvokeAsync<IJSObjectReference>("import", TheModule);
        }
        catch when (_disposed)
        {
            // The label left the screen while the module was still loading. The label
            // works perfectly well without the client either way.
            return;
        }

        // Disposal may have happened while the import was awaited. The module that just arrived is
        // released here instead of being attached.
        if (_disposed)
        {
            try
            {
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }

            return;
        }

        await _module.InvokeVoidAsync("attach", args: new object[] { _label });
    }

    /// <summary>
    /// The CSS class that places the label according to what the group is.
    /// </summary>
    string? PairModifier
        => Group is not null
            ? "labelled-input-grouped"
            : Indented
                ? "labelled-input-indented"
                : null;

    /// <summary>
    /// The CSS class of the label itself.
    /// </summary>
    string LabelClasses
        => Group is not null && Indented
            ? "labelled-input-label labelled-input-label-indented"
            : "labelled-input-label";
}
