/*
 * Renders the apply preview dialog with each message text alongside the name of the string it was
 * built from. It then checks that the warning and refusal elements show the texts and that no
 * Cluster_ string name appears anywhere in the markup.
 */
using Bunit;
using ZenvoMex.Ui.Components.Overlays;

namespace ZenvoMex.Ui.Tests;

public sealed class ApplyPreviewDialogTests : UiContext
{
    [Fact]
    public void TheWarningAndRefusalAreToldInWordsNotByTheNamesOfTheirStrings()
    {
        // The cluster screen hands each text with the names of the strings it was made of.
        var dialog = Render<ApplyPreviewDialog>(p => p
            .Add(d => d.Kind, "Deployment").Add(d => d.Name, "web").Add(d => d.Before, "a: 1").Add(d => d.After, "a: 2")
            .Add(d => d.Warning, "Applying takes over fields from others: cpu (by other)").Add(d => d.WarningMessage, "Cluster_Compare_Taken")
            .Add(d => d.Refusal, "web was refused.").Add(d => d.RefusalMessage, "Cluster_Refused"));

        Assert.Contains("Applying takes over fields from others: cpu (by other)", dialog.Find("[data-message=warning]").TextContent);
        Assert.Contains("web was refused.", dialog.Find("[data-message=refusal]").TextContent);
        // Checking the whole markup also catches a string name leaking outside the two message
        // elements.
        Assert.DoesNotContain("Cluster_", dialog.Markup);
    }
}
