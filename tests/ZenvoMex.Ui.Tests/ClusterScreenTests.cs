using System.Diagnostics;
using System.Reflection;
using Bunit;
using Jalronor.Sdk.ApiClient.DependencyInjection;
using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using ZenvoMex.Application.DependencyInjection;
using ZenvoMex.Infrastructure.DependencyInjection;
using ZenvoMex.Ui.DependencyInjection;
using ZenvoMex.Ui.Screens.Cluster;

namespace ZenvoMex.Ui.Tests;

/// <summary>The cluster screen over the Kubernetes API stand-in, with the program's own services.</summary>
[Collection(nameof(TheCluster))]
public sealed class ClusterScreenTests : UiContext, IAsyncLifetime
{
    readonly string _folder = Directory.CreateTempSubdirectory("cluster-screen-").FullName;

    public ClusterScreenTests(TheCluster cluster)
    {
        _ = cluster;
        var settings = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            [JalronorSite.BaseAddressKey] = "http://127.0.0.1/",
        }).Build();
        Services.AddSingleton<IAppDataFolder>(new Folder(_folder))
            .AddSingleton<ISecretStore, InMemorySecretStore>()
            .AddSingleton<IExternalLinks>(Browser)
            .AddSingleton<IDesktopLifetime, StaysOpen>()
            .AddDesktopHostKind(DesktopHostKind.Maui)
            .AddDesktopMachineIo();
        Services.AddDesktopSettings().AddDesktopReopening().AddDesktopUpdates(settings)
            .AddZenmeViapplication().AddTelnerixInfrastructure()
            .AddZenmeViaccount(settings,
                services => services.AddSecretApiSessionStore("tests.session"),
                services => services.AddFileNonCommercialUse(),
                services => services.AddHardwareMachineIdentity(),
                services => services.AddFileLicenseStore());
        SetRendererInfo(new RendererInfo("Server", isInteractive: true));
    }

    /// <summary>The screen of the stand-in's cluster, once its kinds are counted.</summary>
    IRenderedComponent<ClusterScreen> Opened()
    {
        var screen = Render<ClusterScreen>(parameters => parameters.Add(screen => screen.Context, TheCluster.Context));
        screen.WaitForAssertion(() => Assert.Matches(@"^\d+$", Node(screen, "Pods").QuerySelector(".tree-node-hint")?.TextContent.Trim() ?? ""), TimeSpan.FromSeconds(20));
        return screen;
    }

    [Fact]
    public void Opening_a_cluster_shows_its_kinds_with_counts_and_a_kind_lists_its_resources()
    {
        var screen = Opened();

        Node(screen, "Pods").DoubleClick();
        screen.WaitForAssertion(() => Assert.Contains("web-6d8f7c9b5-x2k9p", screen.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void The_overview_and_the_topology_draw_what_they_read()
    {
        var screen = Opened();

        Node(screen, "Overview").DoubleClick();
        screen.WaitForAssertion(() => Assert.Contains("node-a", screen.Markup), TimeSpan.FromSeconds(20));
        Node(screen, "Topology").DoubleClick();
        screen.WaitForAssertion(() => Assert.Contains("PersistentVolumeClaim", screen.Markup), TimeSpan.FromSeconds(20));
    }

    [Fact]
    public void A_dashboard_is_created_renamed_given_a_chart_and_deleted()
    {
        var screen = Opened();
        var text = Services.GetRequiredService<IStringLocalizer<ClusterScreen>>();

        Node(screen, text["Cluster_Dashboards"]).ContextMenu();
        Line(screen, text["Cluster_NewDashboard"]).Click();
        screen.WaitForAssertion(() => Assert.False(Button(screen, text["Cluster_NewDashboard_Submit"]).HasAttribute("disabled")));
        Button(screen, text["Cluster_NewDashboard_Submit"]).Click();
        screen.WaitForAssertion(() => Node(screen, text["Cluster_DashboardSuggestion", 1]), TimeSpan.FromSeconds(5));

        Node(screen, text["Cluster_DashboardSuggestion", 1]).ContextMenu();
        Line(screen, text["Cluster_RenameDashboard"]).Click();
        screen.WaitForElement("[data-field=dashboard-name]").Input("Team board");
        screen.WaitForAssertion(() => Assert.False(Button(screen, text["Cluster_RenameDashboard_Submit"]).HasAttribute("disabled")));
        Button(screen, text["Cluster_RenameDashboard_Submit"]).Click();
        screen.WaitForAssertion(() => Node(screen, "Team board"), TimeSpan.FromSeconds(5));

        screen.WaitForElement("[data-action=add-chart]").Click();
        screen.WaitForElement("[data-field=title]").Input("Requests");
        screen.WaitForElement("[data-field=query]").Input("sum(rate(http_requests_total[5m]))");
        screen.WaitForElement("[data-action=confirm]").Click();
        screen.WaitForAssertion(() => Assert.Single(screen.FindAll("[data-action=edit]")), TimeSpan.FromSeconds(5));

        Node(screen, "Team board").ContextMenu();
        Line(screen, text["Cluster_DeleteDashboard"]).Click();
        screen.WaitForElement("[data-action=confirm]").Click();
        screen.WaitForAssertion(() => Assert.DoesNotContain(screen.FindAll("[role=treeitem] .tree-node-label"), label => label.TextContent.Trim() == "Team board"), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void An_analysis_lists_the_findings_and_ignoring_one_hides_it()
    {
        var screen = Opened();
        var text = Services.GetRequiredService<IStringLocalizer<ClusterScreen>>();
        var findings = Services.GetRequiredService<IStringLocalizer<ZenvoMex.Ui.Components.Analysis.ClusterFindings>>();
        int Shown() => int.Parse(screen.Find(".cluster-findings").GetAttribute("data-findings") ?? "0");

        screen.Find($".stripe-button[aria-label=\"{text["Cluster_Analysis"]}\"]").Click();
        screen.WaitForAssertion(() => Assert.True(Shown() > 0), TimeSpan.FromSeconds(20));
        var before = Shown();

        screen.FindAll(".cluster-findings [role=treeitem]").First(node => !node.HasAttribute("aria-expanded")).ContextMenu();
        Line(screen, findings["Findings_IgnoreResource"]).Click();
        screen.WaitForAssertion(() => Assert.Equal(before - 1, Shown()), TimeSpan.FromSeconds(10));
    }

    /// <summary>The open popup's line labelled <paramref name="label"/>.</summary>
    static AngleSharp.Dom.IElement Line(IRenderedComponent<ClusterScreen> screen, string label) =>
        screen.WaitForElements(".popup-line-label").First(line => line.TextContent.Trim() == label).Closest("[role]")!;

    /// <summary>The button that reads <paramref name="label"/>.</summary>
    static AngleSharp.Dom.IElement Button(IRenderedComponent<ClusterScreen> screen, string label) =>
        screen.FindAll("button").First(button => button.TextContent.Trim() == label);

    /// <summary>The resources tree's entry labelled <paramref name="label"/>.</summary>
    static AngleSharp.Dom.IElement Node(IRenderedComponent<ClusterScreen> screen, string label) =>
        screen.FindAll("[role=treeitem]").First(node => node.QuerySelector(".tree-node-label")?.TextContent.Trim() == label);

    Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;

    /// <summary>Some of the program's services only dispose asynchronously.</summary>
    async Task IAsyncLifetime.DisposeAsync()
    {
        await DisposeAsync();
        Directory.Delete(_folder, recursive: true);
    }

    sealed record Folder(string Path) : IAppDataFolder;

    /// <summary>Stands in for the browser: keeps the addresses it is asked to open.</summary>
    sealed class OpenedLinks : IExternalLinks
    {
        public List<Uri> Opened { get; } = [];

        public Task OpenAsync(Uri address, CancellationToken cancellationToken)
        {
            Opened.Add(address);
            return Task.CompletedTask;
        }
    }

    readonly OpenedLinks Browser = new();

    /// <summary>Stands in for the window's lifetime: the test's window is never closed.</summary>
    sealed class StaysOpen : IDesktopLifetime
    {
        public void Quit()
        {
        }

        public Task<bool> RequestCloseAsync(CancellationToken cancellationToken) => Task.FromResult(false);

        public IDisposable AddCloseGuard(Func<CancellationToken, Task<bool>> canClose) => new CancellationTokenSource();
    }
}

/// <summary>The Kubernetes API stand-in, one process for every test, found by the program through KUBECONFIG.</summary>
public sealed class TheCluster : IAsyncLifetime
{
    public const string Context = "stand-in";

    readonly string _folder = Directory.CreateTempSubdirectory("ui-tests-").FullName;
    Process? _server;

    public async Task InitializeAsync()
    {
        var dll = typeof(TheCluster).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(each => each.Key == "KubernetesApi").Value!;
        var kubeconfig = Path.Combine(_folder, "config");
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        foreach (var each in new[] { dll, "--port", "0", "--kubeconfig", kubeconfig }) start.ArgumentList.Add(each);
        _server = Process.Start(start)!;
        using var waiting = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        while (await _server.StandardOutput.ReadLineAsync(waiting.Token) is { } line && !line.StartsWith("listening on ", StringComparison.Ordinal))
        {
        }

        _ = _server.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        Environment.SetEnvironmentVariable("KUBECONFIG", kubeconfig);
    }

    public async Task DisposeAsync()
    {
        _server!.Kill(entireProcessTree: true);
        await _server.WaitForExitAsync();
        _server.Dispose();
        Directory.Delete(_folder, recursive: true);
    }
}

[CollectionDefinition(nameof(TheCluster))]
public sealed class TheClusterCollection : ICollectionFixture<TheCluster>;
