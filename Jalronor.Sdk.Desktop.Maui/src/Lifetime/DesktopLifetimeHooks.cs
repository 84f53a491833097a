using System;
using System.Threading.Tasks;
using Jalronor.Sdk.Desktop.Lifetime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Maui.Lifetime;

/// <summary>
/// Reaches the session's <see cref="MauiDesktopLifetime"/> from native
/// callbacks, which take nothing when they must answer quickly.
/// </summary>
internal static class DesktopLifetimeHooks
{
    
    /// <summary>
    /// The session's lifetime, or <c>null</c> if none is registered.
    /// </summary>
    public static MauiDesktopLifetime? Lifetime()
        => IPlatformApplication.Current?.Services.GetService<IDesktopLifetime>() as MauiDesktopLifetime;
    
    /// <summary>
    /// Decides a close later on the UI thread, for a window close arriving on
    /// a platform thread.
    /// </summary>
    public static void RequestCloseLater(MauiDesktopLifetime lifetime)
        => Later(() => lifetime.RequestCloseAsync(CancellationToken.None));

    /// <summary>
    /// Decides a termination later on the UI thread, which
    /// <see cref="MauiDesktopLifetime.DecideTerminationAsync"/> requires.
    /// </summary>
    public static void DecideTerminationLater(MauiDesktopLifetime lifetime)
        => Later(lifetime.DecideTerminationAsync);

    /// <summary>
    /// The returned Task is not awaited, so callers get back control at once.
    /// </summary>
    private static void Later(Func<Task> decide)
    {
        var dispatcher = Microsoft.Maui.Controls.Application.Current?.Dispatcher;
        
        // Dispatch returns false when the work was not queued; running it inline then keeps the
        // decision, and its reply, from being lost.
        if (dispatcher is null || !dispatcher.Dispatch(() => decide()))
            decide();
    }
}
