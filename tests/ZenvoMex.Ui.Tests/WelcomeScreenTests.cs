using Bunit;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using ZenvoMex.Application.DependencyInjection;
using ZenvoMex.Domain.Settings;
using ZenvoMex.Infrastructure.DependencyInjection;
using ZenvoMex.Ui.Screens.Welcome;

namespace ZenvoMex.Ui.Tests;

public sealed class WelcomeScreenTests : UiContext
{
    readonly string _folder = Directory.CreateTempSubdirectory("welcome-").FullName;

    public WelcomeScreenTests()
    {
        Services.AddSingleton<IAppDataFolder>(new Folder(_folder));
        Services.AddDesktopSettings().AddDesktopReopening().AddDesktopUpdates(new ConfigurationBuilder().Build())
            .AddZenmeViapplication().AddTelnerixInfrastructure();
    }

    [Fact]
    public async Task The_list_shows_the_contexts_of_the_kubeconfig_and_the_search_narrows_it()
    {
        var kubeconfig = Path.Combine(_folder, "config");
        await File.WriteAllTextAsync(kubeconfig, """
            apiVersion: v1
            kind: Config
            current-context: dev
            clusters:
            - name: local
              cluster: { server: "https://127.0.0.1:6443" }
            users:
            - name: admin
              user: { token: "t" }
            contexts:
            - name: dev
              context: { cluster: local, user: admin }
            - name: staging
              context: { cluster: local, user: admin }
            - name: prod
              context: { cluster: local, user: admin }
            """);
        await Dispatcher.SendAsync(new SaveDesktopSettingsSection<AppKubeconfig>(
            new AppKubeconfig { Source = AppKubeconfigSource.Files, Files = [kubeconfig] }));

        var welcome = Render<WelcomeScreen>();
        string[] Shown() => [.. welcome.FindAll(".project-list-item-name").Select(name => name.TextContent.Trim())];
        welcome.WaitForAssertion(() => Assert.Equal(["dev", "prod", "staging"], Shown().Order()), TimeSpan.FromSeconds(15));
        Assert.Equal("local · https://127.0.0.1:6443", welcome.Find(".project-list-item-detail").TextContent.Trim());

        welcome.Find(".welcome-toolbar input").Input("stag");
        welcome.WaitForAssertion(() => Assert.Equal(["staging"], Shown()), TimeSpan.FromSeconds(15));

        welcome.Find(".welcome-toolbar input").Input("nothing-like-it");
        var text = Services.GetRequiredService<IStringLocalizer<WelcomeScreen>>();
        welcome.WaitForAssertion(() => Assert.Equal(text["Welcome_NoMatch", "nothing-like-it"].Value, welcome.Find(".welcome-no-match").TextContent), TimeSpan.FromSeconds(15));
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        Directory.Delete(_folder, recursive: true);
    }

    sealed record Folder(string Path) : IAppDataFolder;
}
