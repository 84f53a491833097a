/*
 * Copies text to the browser clipboard through a JavaScript module that is imported on the first
 * write and reused by later writes. A JavaScript error raised by the import or by the write call
 * comes back as false, and disposal releases the module if one was loaded.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui;

/// <summary>Calls the native Clipboard API.</summary>
public sealed class Clipboard : IAsyncDisposable
{
    private readonly IJSRuntime _scripts;

    /// <summary>
    /// Null until the first write and again after disposal, so a write after disposal imports the
    /// module anew.
    /// </summary>
    private IJSObjectReference? _module;

    public Clipboard(IJSRuntime scripts)
    {
        ArgumentNullException.ThrowIfNull(scripts);

        _scripts = scripts;
    }

    /// <summary>
    /// See <see href="https://web.dev/articles/async-clipboard">"Unblocking clipboard access" (developer.chrome.com/, 2024)</see>.
    /// </summary>
    /// <returns>Whether text has been copied.</returns>
    public async Task<bool> WriteAsync(string text, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(text);

        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            _module ??= await _scripts.InvokeAsync<IJSObjectReference>("import", cancellationToken, "./_content/Jalronor.Sdk.Ui/clipboard.js");

            return await _module.InvokeAsync<bool>("writeText", cancellationToken, text);
        }
        catch (JSException)
        {
            return false;
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_module is null)
        {
            return;
        }

        // A lost browser connection is ignored so that disposal still completes and clears the
        // reference.
        try
        {
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
        }

        _module = null;
    }
}
