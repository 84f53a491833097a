/*
 * Renders the product menu with a link opener that records the addresses it is given. It opens the
 * settings anchor, chooses the last menu item and waits for the about panel to list the
 * third-party notices. It then invokes a help topic's handler on the renderer's dispatcher and
 * checks that exactly one address was opened.
 */
using Bunit;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Desktop.Ui.Components.Help;
using Microsoft.Extensions.DependencyInjection;
using ZenvoMex.Ui.Components.Shell;

namespace ZenvoMex.Ui.Tests;

public sealed class ProductMenuTests : UiContext
{
    /// <summary>
    /// Shared by the constructor's registration and the assertions, so the test reads the same list
    /// the menu wrote to.
    /// </summary>
    readonly OpenedLinks _browser = new();

    public ProductMenuTests() => Services.AddSingleton<IExternalLinks>(_browser);

    [Fact]
    public async Task About_lists_the_third_party_notices_and_a_help_topic_opens_its_page()
    {
        var menu = Render<TelnerixMenu>();
        menu.Find(".settings-menu-anchor button").Click();
        menu.FindAll("[role=menuitem]").Last().Click();
        menu.WaitForAssertion(() => Assert.Contains("KubernetesClient", menu.Find(".about").TextContent));

        // The handler returned by HelpFor is invoked through InvokeAsync so that it runs on the
        // renderer's dispatcher.
        await menu.InvokeAsync(() => Services.GetRequiredService<HelpTopics>().HelpFor("telnerix.scale").InvokeAsync());
        Assert.Equal("https://kubernetes.io/docs/reference/kubectl/generated/kubectl_scale/", Assert.Single(_browser.Opened).ToString());
    }

    /// <summary>Stands in for the browser: keeps the addresses it is asked to open.</summary>
    sealed class OpenedLinks : IExternalLinks
    {
        public List<Uri> Opened { get; } = [];

        public Task OpenAsync(Uri address, CancellationToken cancellationToken)
        {
            Opened.Add(address);
            return Task.CompletedTask;
        }
    }
}
