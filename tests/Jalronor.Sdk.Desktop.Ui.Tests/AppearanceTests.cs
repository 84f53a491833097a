/*
 * Checks that the saved theme and density reach the page: the app passes them as CSS class names
 * to the "apply" function of its script module. The script runs loosely, so unanswered calls do
 * not fail. "apply" is expected to run twice, once at the first render and once after the settings
 * are saved. The last call must carry only the new classes.
 */
using Bunit;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Ui.Screens.App;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Ui.Tests;

public sealed class AppearanceTests : ShellContext
{
    [Fact]
    public async Task A_theme_and_density_saved_in_the_settings_go_onto_the_page_as_its_classes()
    {
        var page = JSInterop.SetupModule(DesktopApp.Script);
        page.Mode = JSRuntimeMode.Loose;
        var app = Render<DesktopApp>(parameters => parameters.Add(shell => shell.Product, "Product").Add(shell => shell.AppAssembly, typeof(AppearanceTests).Assembly));
        var settings = Services.GetRequiredService<DesktopSettingsState>().Current;

        await Services.GetRequiredService<IDispatcher>().SendAsync(
            new SaveDesktopSettings(settings with { Theme = DesktopTheme.Dark, Density = DesktopDensity.Compact }));

        app.WaitForAssertion(() => Assert.Equal(2, page.Invocations["apply"].Count));
        // The call carries exactly one argument, a string array, with the theme class first and
        // the density class second.
        var classes = Assert.IsType<string[]>(Assert.Single(page.Invocations["apply"].Last().Arguments));
        Assert.Equal(["theme-dark", "density-compact"], classes);
    }
}
