/*
 * Checks that turning a question off in the settings dialog takes effect only when the dialog is
 * left with OK. The confirmation is registered before the dialog renders, so the Confirmations
 * page lists it. The test clicks the category, then the checkbox row, then OK. It expects the
 * close callback to run and the confirmation service to stop asking.
 */
using Bunit;
using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Tests;

public sealed class SettingsDialogTests : ShellContext
{
    [Fact]
    public void A_question_turned_off_in_the_settings_is_no_longer_asked_once_the_dialog_is_left_with_OK()
    {
        var restart = new DesktopConfirmation { Key = "restart", Skipping = DesktopConfirmationSkipping.Skippable };
        // Registering before Render matters: bUnit does not allow services to be added once a
        // component has been rendered.
        Services.AddDesktopConfirmations(confirmations =>
            confirmations.Skippable<SettingsDialogTests>(restart, "Restart", "askBeforeRestart", "RestartHint"));
        var closed = false;
        var dialog = Render<SettingsDialog>(parameters => parameters
            .Add(d => d.OnClose, EventCallback.Factory.Create(this, () => closed = true)));

        var category = Services.GetRequiredService<IStringLocalizer<SettingsDialog>>()["SettingsDialog_Confirmations"].Value;
        // The category is found by its localized tree label.
        dialog.FindAll("[role=treeitem]").Single(item => item.TextContent.Contains(category)).Click();
        // Clicking the only checkbox row turns off the one registered question.
        dialog.Find(".confirmations-page .checkbox-row").Click();
        Press<SettingsDialog>(dialog, "SettingsDialog_Ok");

        // Closing happens asynchronously after OK, so the test waits for it.
        dialog.WaitForAssertion(() => Assert.True(closed));
        Assert.False(Services.GetRequiredService<DesktopConfirmations>().ShouldAsk(restart));
    }
}
