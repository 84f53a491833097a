/*
 * Opens a URI with the system's default handler on the main thread, and raises an error when
 * nothing was opened.
 */
using Jalronor.Sdk.Desktop.Links;

namespace Jalronor.Sdk.Desktop.Maui.Links;

/// <inheritdoc />
public sealed class MauiExternalLinks : IExternalLinks
{
    
    /// <inheritdoc />
    public async Task OpenAsync(Uri address, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(address);
        
        // Cancellation is checked only before the launch; the token is not passed on.
        cancellationToken.ThrowIfCancellationRequested();

        var opened = await MainThread.InvokeOnMainThreadAsync(
                () => Launcher.Default.OpenAsync(address)
            );

        if (!opened)
            throw new InvalidOperationException($"The system opened nothing for '{address}'.");
    }
    
}
