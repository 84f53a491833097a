/*
 * Turns a MAUI app builder into a desktop Blazor host, adds configuration from embedded JSON
 * resources, and builds the app with its startup steps. UseDesktopApp registers an application
 * factory that receives the window options and the root component type, and it adds the Blazor
 * WebView services. ReadEmbeddedSettings adds the base settings and then the production settings,
 * so later values override earlier ones. BuildDesktopApp records the running version, builds the
 * app, validates it, applies the culture and runs each startup work item, blocking until all of
 * this is done.
 */
using System.Reflection;
using CommunityToolkit.Maui;
using Jalronor.Sdk.Localization.DependencyInjection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Hosting;
using AppHostBuilderExtensions = Microsoft.Maui.Controls.Hosting.AppHostBuilderExtensions;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

public static class DesktopAppBuilderExtensions
{
    public static MauiAppBuilder UseDesktopApp<TRoot>(this MauiAppBuilder builder, DesktopWindowOptions window) where TRoot : IComponent
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(window);
        // The root component type is captured here and handed to the application, which passes it
        // to the page of each window it creates.
        var root = new DesktopRootComponent { Type = typeof(TRoot) };
        AppHostBuilderExtensions.UseMauiApp<DesktopMauiApplication>(builder, services => new DesktopMauiApplication(services, window, root)).UseMauiCommunityToolkit();
        builder.Services.AddMauiBlazorWebView();
        return builder;
    }

    public static MauiAppBuilder ReadEmbeddedSettings(this MauiAppBuilder builder, Assembly assembly)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(assembly);
        var name = assembly.GetName().Name;
        // Resource names are prefixed with the assembly name, e.g. "MyApp" gives
        // "MyApp.appsettings.json"; if either resource is missing, Read throws.
        Read(builder.Configuration, assembly, name + ".appsettings.json");
        Read(builder.Configuration, assembly, name + ".appsettings.Production.json");
        return builder;
    }

    public static MauiApp BuildDesktopApp(this MauiAppBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);
        // This in-memory source is added last, so this version overrides any value for the same
        // key in the JSON settings.
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?> { [CurrentVersionKey] = VersionRunning() });
        var app = builder.Build();
        app.Services.GetRequiredService<IStartupValidator>().Validate();
        // Task.Run with a blocking wait makes the async culture setup finish before the method
        // continues.
        Task.Run(async () => await app.Services.UseJalronorCultureAsync().ConfigureAwait(false)).GetAwaiter().GetResult();
        // The startup work runs once the culture is in place, before the first window is shown.
        Task.Run(async () =>
        {
            // Work items run one at a time, each awaited before the next starts, with no
            // cancellation.
            foreach (var work in app.Services.GetServices<Jalronor.Sdk.Desktop.Lifetime.IDesktopStartupWork>())
                await work.RunAsync(CancellationToken.None).ConfigureAwait(false);
        }).GetAwaiter().GetResult();
        return app;
    }

    private static void Read(Microsoft.Extensions.Configuration.IConfigurationBuilder configuration, Assembly assembly, string name)
    {
        using var stream = assembly.GetManifestResourceStream(name) ?? throw new InvalidOperationException($"The settings '{name}' are not embedded in the app.");
        configuration.AddJsonStream(stream);
    }

    private static string VersionRunning()
    {
        var version = AppInfo.Current.Version;
        // System.Version reports -1 for unset parts, so they are clamped to zero; e.g. version 2.1
        // gives "2.1.0".
        return string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{version.Major}.{Math.Max(version.Minor, 0)}.{Math.Max(version.Build, 0)}");
    }

    private const string CurrentVersionKey = "DesktopUpdates:CurrentVersion";
}
