using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>
/// Roving tab index within a focusable row, loading the isolated module on first use.
/// </summary>
/// <param name="scripts">The JavaScript runtime.</param>
internal sealed class RovingFocus(IJSRuntime scripts) : IAsyncDisposable
{
    private Task<IJSObjectReference>? _importing;
    private IJSObjectReference? _module;
    private ElementReference _row;

    /// <summary>
    /// Rove focus within a row when an arrow key is pressed.
    /// </summary>
    /// <param name="row">The row.</param>
    /// <param name="orientation">The row orientation.</param>
    public async Task RoveAsync(ElementReference row, string orientation)
    {
        // Remembered so disposal can tell the module which row to release; only the last row roved
        // is kept.
        _row = row;
        var module = await ModuleAsync();
        await module.InvokeVoidAsync("rove", row, orientation);
    }

    /// <inheritdoc/>
    public async ValueTask DisposeAsync()
    {
        // Nothing was imported, so there is nothing to release or dispose.
        if (_module is null)
        {
            return;
        }
        try
        {
            await _module.InvokeVoidAsync("release", _row);
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
        }
    }

    private async Task<IJSObjectReference> ModuleAsync()
    {
        // The first call starts the import and later calls await the same task, so concurrent
        // callers share one module load instead of importing it twice.
        var importing = _importing ??= scripts
            .InvokeAsync<IJSObjectReference>("import", "./_content/Jalronor.Sdk.Ui/Components/Shell/Roving.js")
            .AsTask();

        try
        {
            return _module = await importing;
        }
        catch when (_importing == importing)
        {
            _importing = null;
            throw;
        }
    }
}
