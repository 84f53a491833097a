using Foundation;
using Jalronor.Sdk.Desktop.Maui.Lifetime;
using Microsoft.Maui.Hosting;

namespace ZenvoMex.Maui;

[Register("AppDelegate")]
public class AppDelegate : DesktopApplicationDelegate
{
    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
