/*
 * Starts the MAUI program twice in one process. The first start resolves the settings state and
 * the dispatcher and saves de-DE as the culture, and the second start must then apply that culture
 * on its own.
 */
using System.Globalization;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Settings;
using Microsoft.Extensions.DependencyInjection;

namespace ZenvoMex.Maui.Tests;

public sealed class StartTests
{
    /// <summary>
    /// The program's start builds its container with every registration validated, and a language
    /// chosen in the settings dialog is in force at the next start.
    /// </summary>
    [Fact]
    public async Task The_start_validates_the_container_and_applies_the_stored_culture()
    {
        var folder = Directory.CreateTempSubdirectory("maui-tests-").FullName;
        // The data, cache and kubeconfig locations are pointed into a new temporary folder before
        // either start.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(folder, "data"));
        Environment.SetEnvironmentVariable("XDG_CACHE_HOME", Path.Combine(folder, "cache"));
        Environment.SetEnvironmentVariable("KUBECONFIG", Path.Combine(folder, "kubeconfig"));

        await using (var first = MauiProgram.CreateMauiApp())
        {
            using var scope = first.Services.CreateScope();
            var settings = scope.ServiceProvider.GetRequiredService<DesktopSettingsState>().Current;
            await scope.ServiceProvider.GetRequiredService<IDispatcher>()
                .SendAsync(new SaveDesktopSettings(settings with { Culture = "de-DE" }));
        }
        // The default UI culture is reset after the first app is disposed, so the assertion below
        // passes only if the second start sets de-DE itself.
        CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;

        await using var next = MauiProgram.CreateMauiApp();

        Assert.Equal("de-DE", CultureInfo.DefaultThreadCurrentUICulture?.Name);
    }
}
