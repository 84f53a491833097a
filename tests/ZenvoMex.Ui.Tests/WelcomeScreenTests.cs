/*
 * Tests for the welcome screen, each run against real kubeconfig files written into a temporary
 * folder. The constructor adds the desktop, application and infrastructure services on top of the
 * base context, with the app-data folder pointing at that folder, a lifetime that never closes,
 * and a file dialog the test controls. Each test saves the kubeconfig setting through the
 * dispatcher or the settings pages, renders the screen, drives it through clicks, keys and input,
 * and waits for the list to settle. Disposal deletes the folder after the services are let go of.
 */
using Bunit;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Reopening;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using ZenvoMex.Application.DependencyInjection;
using ZenvoMex.Domain.Settings;
using ZenvoMex.Infrastructure.DependencyInjection;
using ZenvoMex.Ui.Components.Settings;
using ZenvoMex.Ui.Screens.Welcome;

namespace ZenvoMex.Ui.Tests;

public sealed class WelcomeScreenTests : UiContext
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own empty folder.
    /// </summary>
    readonly string _folder = Directory.CreateTempSubdirectory("welcome-").FullName;
    /// <summary>
    /// Registered as the file dialog; the settings test sets its Path before each add click and
    /// then waits for that path to be listed.
    /// </summary>
    readonly ClusterScreenTests.PickedFile _picked = new();

    public WelcomeScreenTests()
    {
        // The app-data folder is the temporary folder, so settings and files the services keep
        // stay inside this test.
        Services.AddSingleton<IAppDataFolder>(new Folder(_folder)).AddSingleton<IDesktopLifetime, StaysOpen>()
            .AddDesktopHostKind(DesktopHostKind.Maui).AddDesktopMachineIo().AddSingleton<IFileDialogs>(_picked);
        Services.AddDesktopSettings().AddDesktopReopening().AddDesktopUpdates(new ConfigurationBuilder().Build())
            .AddZenmeViapplication().AddTelnerixInfrastructure();
    }

    [Fact]
    public async Task The_list_shows_the_contexts_of_the_kubeconfig_and_the_search_narrows_it()
    {
        var kubeconfig = Path.Combine(_folder, "config");
        // Only the contexts section is last in this text, which lets the later append add a
        // context without rewriting the file.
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
        // Order() keeps the check independent of the order the screen lists contexts in.
        welcome.WaitForAssertion(() => Assert.Equal(["dev", "prod", "staging"], Shown().Order()), TimeSpan.FromSeconds(15));
        // Find takes the first detail element; every context uses cluster "local", so any of them
        // must show this text.
        Assert.Equal("local · https://127.0.0.1:6443", welcome.Find(".project-list-item-detail").TextContent.Trim());

        // The appended lines continue the contexts list, adding "qa"; the list only shows it after
        // the reload action.
        await File.AppendAllTextAsync(kubeconfig, "\n- name: qa\n  context: { cluster: local, user: admin }\n");
        welcome.Find("[data-action=reload]").Click();
        welcome.WaitForAssertion(() => Assert.Equal(["dev", "prod", "qa", "staging"], Shown().Order()), TimeSpan.FromSeconds(15));

        // "stag" matches only "staging" among the four names.
        welcome.Find(".welcome-toolbar input").Input("stag");
        welcome.WaitForAssertion(() => Assert.Equal(["staging"], Shown()), TimeSpan.FromSeconds(15));

        welcome.Find(".welcome-toolbar input").Input("nothing-like-it");
        var text = Services.GetRequiredService<IStringLocalizer<WelcomeScreen>>();
        // The no-match text is the localized message with the search text as its argument, so the
        // assertion builds it the same way.
        welcome.WaitForAssertion(() => Assert.Equal(text["Welcome_NoMatch", "nothing-like-it"].Value, welcome.Find(".welcome-no-match").TextContent), TimeSpan.FromSeconds(15));
    }

    [Fact]
    public async Task A_click_and_the_arrows_choose_the_context_that_the_menu_keys_then_remove()
    {
        var kubeconfig = Path.Combine(_folder, "config");
        await File.WriteAllTextAsync(kubeconfig, """
            apiVersion: v1
            kind: Config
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
        welcome.WaitForAssertion(() => Assert.Equal(3, welcome.FindAll(".project-list-item").Count), TimeSpan.FromSeconds(15));
        // The names are taken in the order shown, so the click and arrow steps below refer to
        // positions, not to particular names.
        string[] names = [.. welcome.FindAll(".project-list-item-name").Select(name => name.TextContent.Trim())];
        string? Chosen() => welcome.FindAll(".project-list-item[aria-selected=true] .project-list-item-name").SingleOrDefault()?.TextContent.Trim();

        // Clicking the third item and then ArrowUp should leave the second one chosen; a chosen
        // item carries aria-selected=true.
        welcome.FindAll(".project-list-item")[2].Click();
        welcome.WaitForAssertion(() => Assert.Equal(names[2], Chosen()));
        welcome.Find(".project-list").KeyDown(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Key = "ArrowUp" });
        welcome.WaitForAssertion(() => Assert.Equal(names[1], Chosen()));

        // Shift+F10 opens the context menu; wrapping the clicks in WaitForAssertion retries until
        // the menu and then the removal confirmation exist.
        welcome.Find(".project-list").KeyDown(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Key = "F10", ShiftKey = true });
        welcome.WaitForAssertion(() => welcome.FindAll("[role=menuitem]").Last().Click());
        welcome.WaitForAssertion(() => welcome.Find(".welcome-removal [data-action=confirm]").Click());

        // The list must drop only the chosen context, and the file must no longer contain its
        // entry.
        welcome.WaitForAssertion(() => Assert.Equal(names.Where(name => name != names[1]).Order(),
            welcome.FindAll(".project-list-item-name").Select(name => name.TextContent.Trim()).Order()), TimeSpan.FromSeconds(15));
        Assert.DoesNotContain($"name: {names[1]}", await File.ReadAllTextAsync(kubeconfig));
    }

    [Fact]
    public async Task The_last_context_is_reopened_at_start_an_unreachable_server_is_shown_and_an_opening_without_answer_is_cancelled()
    {
        // Port 0 lets the system pick a free port; the listener is started but never reads, so
        // requests to the "silent" cluster get no answer.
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

        // Records "dev" as the context to reopen, so rendering the screen tries to open it at
        // start.
        await Dispatcher.SendAsync(new KeepReopenedProject("dev"));

        var welcome = Render<WelcomeScreen>();
        // Opening "dev" against the "gone" cluster is expected to fail with reason
        // ConnectionFailed, shown as a refusal banner naming the context.
        welcome.WaitForAssertion(() => Assert.Equal("dev", welcome.Find(".welcome-refusal").GetAttribute("data-context")), TimeSpan.FromSeconds(15));
        Assert.Equal("ConnectionFailed", welcome.Find(".welcome-refusal").GetAttribute("data-reason"));
        Assert.Contains("dev", welcome.Find(".welcome-refusal .banner-text").TextContent);

        // The last item is double-clicked to open it; while it waits on the silent server it is
        // marked aria-busy and offers a link or button, whose click must cancel the opening and
        // clear both the busy state and the banner.
        welcome.FindAll(".project-list-item").Last().DoubleClick();
        welcome.WaitForElement(".project-list-item[aria-busy=true] a, .project-list-item[aria-busy=true] button", TimeSpan.FromSeconds(15)).Click();
        welcome.WaitForAssertion(() => Assert.Empty(welcome.FindAll(".project-list-item[aria-busy=true]")), TimeSpan.FromSeconds(15));
        Assert.Empty(welcome.FindAll(".welcome-refusal"));
    }

    [Fact]
    public void The_kubeconfig_files_chosen_in_the_settings_dialog_are_what_the_list_reads_in_their_order()
    {
        // Each file holds a "dev" context plus one context only it has, with a server named after
        // the file, so the list shows which files were read and which one's "dev" won.
        string Kubeconfig(string name, string only)
        {
            File.WriteAllText(Path.Combine(_folder, name), $$"""
                apiVersion: v1
                kind: Config
                clusters: [{ name: {{name}}, cluster: { server: "https://{{name}}:6443" } }]
                users: [{ name: admin, user: { token: "t" } }]
                contexts: [{ name: dev, context: { cluster: {{name}}, user: admin } }, { name: {{only}}, context: { cluster: {{name}}, user: admin } }]
                """);
            return Path.Combine(_folder, name);
        }

        var (a, b, c) = (Kubeconfig("a", "alpha"), Kubeconfig("b", "beta"), Kubeconfig("c", "gamma"));
        var welcome = Render<WelcomeScreen>();
        var settings = Render<TelnerixSettingsPages>();
        var kubeconfig = Services.GetRequiredService<IStringLocalizer<TelnerixSettingsPages>>()["TelnerixSettingsPages_Kubeconfig"].Value;
        settings.WaitForAssertion(() => settings.FindAll("[role=treeitem]").Single(item => item.TextContent.Contains(kubeconfig)).Click());
        // Switches the source to files, which shows the file list and its add, move and remove
        // actions.
        settings.Find("[data-field=files] input").Change(true);
        string[] Listed() => [.. settings.FindAll(".kubeconfig-path").Select(path => path.TextContent)];
        void Add(string path)
        {
            _picked.Path = path;
            settings.Find("[data-action=add]").Click();
            settings.WaitForAssertion(() => Assert.Contains(path, Listed()));
        }

        Add(a);
        Add(b);
        // After adding a then b the list is [a, b]; move-up is expected to give [b, a], and
        // move-down to put it back to [a, b].
        settings.Find("[data-action=move-up]").Click();
        settings.WaitForAssertion(() => Assert.Equal([b, a], Listed()));
        settings.Find("[data-action=move-down]").Click();
        Add(c);
        // The final list must leave out "gamma", so this remove drops c again and a and b remain
        // in that order.
        settings.Find("[data-action=remove]").Click();
        var ok = Services.GetRequiredService<IStringLocalizer<SettingsDialog>>()["SettingsDialog_Ok"].Value;
        // The OK button is found by its localized text; pressing it saves the setting that the
        // welcome screen reads.
        settings.FindAll("button").Single(button => button.TextContent.Trim() == ok).Click();

        welcome.WaitForAssertion(() => Assert.Equal(["alpha", "beta", "dev"], welcome.FindAll(".project-list-item-name").Select(name => name.TextContent.Trim()).Order()), TimeSpan.FromSeconds(15));
        // Both a and b have a "dev" context; it shows a's server, so the file listed first wins
        // for a shared name.
        Assert.Contains("https://a:6443", welcome.FindAll(".project-list-item").Single(item => item.QuerySelector(".project-list-item-name")!.TextContent.Trim() == "dev").TextContent);
    }

    protected override void Dispose(bool disposing)
    {
        // Base disposal comes first so services are let go of before the folder they were given is
        // deleted.
        base.Dispose(disposing);
        Directory.Delete(_folder, recursive: true);
    }

    sealed record Folder(string Path) : IAppDataFolder;

    /// <summary>
    /// Lifetime for the tests: quitting does nothing, a close request is always answered false, and
    /// a close guard is a disposable with no effect.
    /// </summary>
    sealed class StaysOpen : IDesktopLifetime
    {
        public void Quit() { }
        public Task<bool> RequestCloseAsync(CancellationToken cancellationToken) => Task.FromResult(false);
        public IDisposable AddCloseGuard(Func<CancellationToken, Task<bool>> canClose) => new CancellationTokenSource();
    }
}
