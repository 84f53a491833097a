/*
 * Checks that a dialog's size stays within its minimum and within the window, is stored under its
 * SizeKey, and is used again on the next open. "attach" answers with a window of 1000 by 800. A
 * resize to 2000 by 100 is expected to become 900 by 200, and Alt+Shift+ArrowLeft then narrows it
 * by 16.
 */
using Bunit;
using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Ui.Tests;

public sealed class DialogTests : KitContext
{
    [Fact]
    public async Task A_resized_dialog_keeps_within_its_minimum_and_the_window_and_reopens_at_that_size()
    {
        var module = JSInterop.SetupModule("./_content/Jalronor.Sdk.Ui/Components/Overlays/Dialog.razor.js");
        module.Mode = JSRuntimeMode.Loose;
        // This reply stands for the window size the dialog is limited by.
        module.Setup<int[]>("attach", _ => true).SetResult([1000, 800]);
        IRenderedComponent<Dialog> Open() => Render<Dialog>(p => p
            .Add(d => d.Title, "Settings").Add(d => d.SizeKey, "settings")
            .Add(d => d.MinimumWidth, 300).Add(d => d.MinimumHeight, 200));

        var dialog = Open();
        // Height 100 is below the minimum and becomes 200; width 2000 is limited by the 1000-wide
        // window to 900.
        await dialog.Instance.ResizedAsync(2000, 100);

        Assert.Equal(new DialogSize { Width = 900, Height = 200 }, await Services.GetRequiredService<IDialogSizes>().ReadAsync("settings"));
        Assert.Contains("width: 900px; height: 200px", dialog.Find(".dialog").GetAttribute("style"));

        dialog.Find(".dialog").KeyDown(new KeyboardEventArgs { Key = "ArrowLeft", AltKey = true, ShiftKey = true });
        Assert.Equal(new DialogSize { Width = 884, Height = 200 }, await Services.GetRequiredService<IDialogSizes>().ReadAsync("settings"));

        // The first dialog is disposed, so the next Open reads only the stored size.
        await DisposeComponentsAsync();
        Assert.Contains("width: 884px; height: 200px", Open().Find(".dialog").GetAttribute("style"));
    }
}
