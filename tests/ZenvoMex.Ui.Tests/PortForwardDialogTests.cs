/*
 * Renders the port-forward dialog with one declared remote port and records each choice passed to
 * OnForward. The first test confirms twice: once with the prefilled local port, and once after
 * emptying it, which sends 0 to ask for any free port. The second test shows that a remote port of
 * 80 is not copied as the local port. In that case confirming is refused and the local field
 * states the allowed range.
 */
using Bunit;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using ZenvoMex.Ui.Components.Overlays;

namespace ZenvoMex.Ui.Tests;

public sealed class PortForwardDialogTests : UiContext
{
    [Fact]
    public void TheFirstDeclaredPortIsAskedForAndAnEmptiedLocalPortAsksForAnyFreeOne()
    {
        var asked = new List<PortForwardChoice>();
        var dialog = Render<PortForwardDialog>(p => p
            .Add(d => d.Target, "pod db-0")
            .Add(d => d.Options, [new DropdownOption { Value = "5432", Label = "5432 (postgres)" }])
            .Add(d => d.OnForward, choice => asked.Add(choice)));

        dialog.Find("button[data-action=confirm]").Click();
        dialog.Find(".text-field-input").Input("");
        dialog.Find("button[data-action=confirm]").Click();

        // Worked case: remote port 5432 prefills local port 5432, and emptying the field then
        // sends 0.
        Assert.Equal([(5432, 5432), (5432, 0)], asked.Select(choice => (choice.RemotePort, choice.LocalPort)));
    }

    [Fact]
    public void AServicePortBelow1024IsNotForwardedFromTheSameLocalPortAndTheFieldSaysWhichPortsItTakes()
    {
        var asked = new List<PortForwardChoice>();
        var dialog = Render<PortForwardDialog>(p => p
            .Add(d => d.Target, "service web")
            .Add(d => d.Options, [new DropdownOption { Value = "80", Label = "80 (http)" }])
            .Add(d => d.OnForward, choice => asked.Add(choice)));

        dialog.Find("button[data-action=confirm]").Click();

        // No choice is sent, because the local port would be below 1024.
        Assert.Empty(asked);
        Assert.Contains("Enter a port from 1024 to 65535, or leave it empty.", dialog.Find("[data-field=local]").TextContent);
    }
}
