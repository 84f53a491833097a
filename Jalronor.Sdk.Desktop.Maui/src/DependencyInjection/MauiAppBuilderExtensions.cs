using Jalronor.Sdk.Desktop.Maui.Lifetime;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;
using sys = System;

namespace Jalronor.Sdk.Desktop.Maui.DependencyInjection;

/// <summary>
/// <see cref="MauiAppBuilder"/> extensions.
/// </summary>
public static class MauiAppBuilderExtensions
{
    /// <summary>
    /// Hook for the development flow tooling; leaves <paramref name="builder"/> unchanged.
    /// </summary>
    /// <param name="builder">Configures the application.</param>
    /// <returns><paramref name="builder"/>.</returns>
    public static MauiAppBuilder UseDesktopDevFlow(this MauiAppBuilder builder)
    {
        // This only checks for null.
        sys.ArgumentNullException.ThrowIfNull(builder);
        return builder;
    }

    /// <summary>
    /// Lets the operating system ask the application whether it may close.
    /// </summary>
    /// <param name="builder">Configures the application.</param>
    /// <returns><paramref name="builder"/>.</returns>
    /// <remarks>
    /// The Mac Catalyst termination intercept is installed once the application finished launching, and together
    /// with the window closing intercept each time a scene is activated.
    /// </remarks>
    public static MauiAppBuilder UseDesktopLifetime(this MauiAppBuilder builder)
    {
        sys.ArgumentNullException.ThrowIfNull(builder);

        // On Mac Catalyst the app runs the iOS lifecycle, so these iOS events are the ones that
        // fire.
        builder.ConfigureLifecycleEvents(events => events
            .AddiOS(ios => ios
                .FinishedLaunching(static (_, _) =>
                {
                    CatalystTermination.Intercept();
                    // Returning true reports that launching went ahead.
                    return true;
                })
                .SceneOnActivated(static _ =>
                {
                    // These run on every scene activation, so both intercepts must tolerate being
                    // installed again.
                    CatalystWindowClosing.Intercept();
                    CatalystTermination.Intercept();
                })));

        return builder;
    }
}
