using Jalronor.Sdk.Desktop.Ui.Screens.App;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using ZenvoMex.Ui.Components.Settings;
using ZenvoMex.Ui.Components.Shell;

namespace ZenvoMex.Ui;

/// <summary>
/// The root component the program mounts: the desktop app with the Telnerix brand, routes and
/// settings pages.
/// </summary>
public sealed class App : ComponentBase
{
    [Inject]
    private IStringLocalizer<App> Text { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DesktopApp>(0);
        builder.AddComponentParameter(1, nameof(DesktopApp.Product), Text["App_ProductName"].Value);
        builder.AddComponentParameter(2, nameof(DesktopApp.Brand), (RenderFragment)Brand);
        builder.AddComponentParameter(3, nameof(DesktopApp.AppAssembly), typeof(App).Assembly);
        builder.AddComponentParameter(4, nameof(DesktopApp.SettingsPages), (RenderFragment<EventCallback>)SettingsPages);
        builder.CloseComponent();
    }

    private static void Brand(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelnerixProductBrand>(0);
        builder.CloseComponent();
    }

    private static RenderFragment SettingsPages(EventCallback close) => builder =>
    {
        builder.OpenComponent<TelnerixSettingsPages>(0);
        builder.AddComponentParameter(1, nameof(TelnerixSettingsPages.OnClose), close);
        builder.CloseComponent();
    };
}
