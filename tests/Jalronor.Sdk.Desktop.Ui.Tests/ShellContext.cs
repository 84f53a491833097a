using Bunit;
using Jalronor.Sdk.ApiClient.DependencyInjection;
using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using Jalronor.Sdk.Desktop.Ui.DependencyInjection;
using Jalronor.Sdk.Ui.DependencyInjection;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Tests;

/// <summary>A bUnit context with the shell's services as a desktop host adds them, over a fresh application data
/// folder, and script calls answered loosely. The account knows no API: every licence is out of reach.</summary>
public abstract class ShellContext : BunitContext, IAsyncLifetime, IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("desktop-ui-").FullName;
    private bool _disposedAsync;

    protected ShellContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        var settings = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            [JalronorSite.BaseAddressKey] = "http://127.0.0.1/",
        }).Build();
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddUi();
        Services.AddSingleton<IAppDataFolder>(new Folder(_folder))
            .AddSingleton<ISecretStore, InMemorySecretStore>()
            .AddSingleton<IExternalLinks, NoBrowser>()
            .AddScoped<IDispatcher, Jalronor.Sdk.Application.Dispatching.Dispatcher>()
            .AddScoped<SettingsOpening>()
            .AddDesktopHostKind(DesktopHostKind.Maui)
            .AddDesktopSettings()
            .AddDesktopUpdates(settings)
            .AddWindowNotifications()
            .AddProductAccess(settings, "product", "product.entitlements",
                services => services.AddSecretApiSessionStore("tests.session"),
                services => services.AddFileNonCommercialUse(),
                services => services.AddHardwareMachineIdentity(),
                services => services.AddFileLicenseStore());
    }

    /// <summary>Presses the button or link that reads as <paramref name="key"/> of <typeparamref name="TTexts"/>.</summary>
    protected void Press<TTexts>(IRenderedComponent<IComponent> rendered, string key)
    {
        var label = Services.GetRequiredService<IStringLocalizer<TTexts>>()[key].Value;
        rendered.FindAll("button").Single(button => button.TextContent.Trim() == label).Click();
    }

    Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;

    // Disposed asynchronously, so services that only dispose asynchronously (the clipboard) are let go of.
    async Task IAsyncLifetime.DisposeAsync()
    {
        await DisposeAsync();
        _disposedAsync = true;
    }

    void IDisposable.Dispose()
    {
        if (!_disposedAsync) Dispose();
        Directory.Delete(_folder, recursive: true);
    }

    private sealed class Folder(string path) : IAppDataFolder
    {
        public string Path => path;
    }

    private sealed class NoBrowser : IExternalLinks
    {
        public Task OpenAsync(Uri address, CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
