/*
 * Renders the component gallery with a link opener that does nothing, and checks that each listed
 * sample's localized title appears among the group and window-sample titles. It then presses the
 * first button inside the logs sample and waits until that sample's text holds the localized
 * sample line formatted with "app".
 */
using Bunit;
using Jalronor.Sdk.Desktop.Links;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using ZenvoMex.Ui.Screens.Components;

namespace ZenvoMex.Ui.Tests;

public sealed class ComponentsScreenTests : UiContext
{
    /// <summary>
    /// Registered in the constructor so that IExternalLinks can be resolved from the container
    /// before any Render call.
    /// </summary>
    public ComponentsScreenTests() => Services.AddSingleton<IExternalLinks>(new NoBrowser());

    [Fact]
    public void The_gallery_shows_its_sample_pages_and_the_logs_sample_opens_on_its_first_viewer()
    {
        var text = Services.GetRequiredService<IStringLocalizer<ComponentsScreen>>();
        var gallery = Render<ComponentsScreen>();
        string[] titles = [.. gallery.FindAll(".components-group-title, .components-window-sample-title").Select(title => title.TextContent)];
        foreach (var key in new[] { "Components_Banners", "Components_ToolWindow", "Components_Table", "Components_Logs", "Components_Window" })
            Assert.Contains(text[key].Value, titles);

        var logs = gallery.Find("[data-logs]");
        logs.QuerySelector("button")!.Click();

        // WaitForAssertion retries after each later render, so the viewer's content may arrive
        // after the click rather than at once.
        gallery.WaitForAssertion(() => Assert.Contains(text["Components_Logs_Sample", "app"].Value, gallery.Find("[data-logs]").TextContent));
    }

    /// <summary>Stands in for the browser a help link opens; the gallery's help is not pressed here.</summary>
    sealed class NoBrowser : IExternalLinks
    {
        public Task OpenAsync(Uri address, CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
