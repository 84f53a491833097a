/*
 * Builds the MAUI desktop app by setting up the host window and desktop behaviours, registering
 * the application, infrastructure, UI, account, telemetry and update services, then building with
 * strict container validation and starting DesktopUsage.
 */
using Jalronor.Sdk.ApiClient.DependencyInjection;
using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Maui.DependencyInjection;
using Jalronor.Sdk.Desktop.Maui.Hosting;
using Jalronor.Sdk.Desktop.Telemetry.DependencyInjection;
using Jalronor.Sdk.Desktop.Telemetry;
using Jalronor.Sdk.Desktop.Velopack.DependencyInjection;
using Jalronor.Sdk.Localization.DependencyInjection;
using ZenvoMex.Application.DependencyInjection;
using ZenvoMex.Infrastructure.DependencyInjection;
using ZenvoMex.Ui;
using ZenvoMex.Ui.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Maui.Hosting;

namespace ZenvoMex.Maui;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        // The title is a delegate, so the App_ProductName lookup runs only once a service provider
        // exists.
        builder
            .UseDesktopApp<ZenvoMex.Ui.App>(new DesktopWindowOptions
            {
                Title = static services => services.GetRequiredService<IStringLocalizer<ZenvoMex.Ui.App>>()["App_ProductName"],
                Logo = "_content/ZenvoMex.Ui/brand/telnerix.png",
            })
            .UseDesktopDevFlow()
            .UseDesktopLifetime()
            .ReadEmbeddedSettings(typeof(MauiProgram).Assembly);

        builder.Services
            .AddDesktopMauiMachine()
            .AddJalronorLocalization(builder.Configuration)
            .AddDesktopSettings()
            .AddDesktopReopening()
            .AddJalronorStoredCulture()
            .AddZenmeViapplication()
            .AddTelnerixInfrastructure()
            .AddTelnerixUi()
            .AddZenmeViaccount(
                builder.Configuration,
                services => services.AddSecretApiSessionStore("zenvomex.session"),
                services => services.AddFileNonCommercialUse(),
                services => services.AddHardwareMachineIdentity(),
                services => services.AddFileLicenseStore())
            .AddDesktopTelemetry(builder.Configuration, "zenvomex")
            .AddDesktopUpdates(builder.Configuration)
            .UsingVelopack();

        // ValidateOnBuild fails the build when any registration cannot be constructed, and
        // ValidateScopes rejects scoped services resolved from the root, so wiring errors show at
        // startup.
        builder.ConfigureContainer(
            new DefaultServiceProviderFactory(new ServiceProviderOptions { ValidateScopes = true, ValidateOnBuild = true }));

        var app = builder.BuildDesktopApp();
        // GetRequiredService throws if DesktopUsage is not registered, and Start runs before the
        // app is returned.
        app.Services.GetRequiredService<DesktopUsage>().Start();
        return app;
    }
}
