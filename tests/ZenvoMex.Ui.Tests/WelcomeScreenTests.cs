using Bunit;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Reopening;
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
        Services.AddSingleton<IAppDataFolder>(new Folder(_folder)).AddSingleton<IDesktopLifetime, StaysOpen>();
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

        await File.AppendAllTextAsync(kubeconfig, "\n- name: qa\n  context: { cluster: local, user: admin }\n");
        welcome.Find("[data-action=reload]").Click();
        welcome.WaitForAssertion(() => Assert.Equal(["dev", "prod", "qa", "staging"], Shown().Order()), TimeSpan.FromSeconds(15));

        welcome.Find(".welcome-toolbar input").Input("stag");
        welcome.WaitForAssertion(() => Assert.Equal(["staging"], Shown()), TimeSpan.FromSeconds(15));

        welcome.Find(".welcome-toolbar input").Input("nothing-like-it");
        var text = Services.GetRequiredService<IStringLocalizer<WelcomeScreen>>();
        welcome.WaitForAssertion(() => Assert.Equal(text["Welcome_NoMatch", "nothing-like-it"].Value, welcome.Find(".welcome-no-match").TextContent), TimeSpan.FromSeconds(15));
    }

    [Fact]
    public async Task The_last_context_is_reopened_at_start_an_unreachable_server_is_shown_and_an_opening_without_answer_is_cancelled()
    {
        using var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        silent.Start();
        var kubeconfig = Path.Combine(_folder, "config");
        await File.WriteAllTextAsync(kubeconfig, $$"""
            apiVersion: v1
            kind: Config
            clusters:
            - name: gone
              cluster: { server: "http://127.0.0.1:1" }
            - name: silent
              cluster: { server: "http://127.0.0.1:{{((System.Net.IPEndPoint)silent.LocalEndpoint).Port}}" }
            users:
            - name: admin
              user: { token: "t" }
            contexts:
            - name: dev
              context: { cluster: gone, user: admin }
            - name: quiet
              context: { cluster: silent, user: admin }
            """);
        await Dispatcher.SendAsync(new SaveDesktopSettingsSection<AppKubeconfig>(
            new AppKubeconfig { Source = AppKubeconfigSource.Files, Files = [kubeconfig] }));

        await Dispatcher.SendAsync(new KeepReopenedProject("dev"));

        var welcome = Render<WelcomeScreen>();
        welcome.WaitForAssertion(() => Assert.Equal("dev", welcome.Find(".welcome-refusal").GetAttribute("data-context")), TimeSpan.FromSeconds(15));
        Assert.Equal("ConnectionFailed", welcome.Find(".welcome-refusal").GetAttribute("data-reason"));
        Assert.Contains("dev", welcome.Find(".welcome-refusal .banner-text").TextContent);

        welcome.FindAll(".project-list-item").Last().DoubleClick();
        welcome.WaitForElement(".project-list-item[aria-busy=true] a, .project-list-item[aria-busy=true] button", TimeSpan.FromSeconds(15)).Click();
        welcome.WaitForAssertion(() => Assert.Empty(welcome.FindAll(".project-list-item[aria-busy=true]")), TimeSpan.FromSeconds(15));
        Assert.Empty(welcome.FindAll(".welcome-refusal"));
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        Directory.Delete(_folder, recursive: true);
    }

    sealed record Folder(string Path) : IAppDataFolder;

    sealed class StaysOpen : IDesktopLifetime
    {
        public void Quit() { }
        public Task<bool> RequestCloseAsync(CancellationToken cancellationToken) => Task.FromResult(false);
        public IDisposable AddCloseGuard(Func<CancellationToken, Task<bool>> canClose) => new CancellationTokenSource();
    }
}
