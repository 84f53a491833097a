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
using ZenvoMex.Application.DependencyInjection;
using ZenvoMex.Infrastructure.DependencyInjection;
using ZenvoMex.Ui.DependencyInjection;
using ZenvoMex.Ui.Screens.Cluster;

namespace ZenvoMex.Ui.Tests;

/// <summary>The cluster screen over the Kubernetes API stand-in, with the program's own services.</summary>
[Collection(nameof(TheCluster))]
public sealed class ClusterScreenTests : UiContext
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

    IRenderedComponent<ClusterScreen> Open() =>
        Render<ClusterScreen>(parameters => parameters.Add(screen => screen.Context, TheCluster.Context));

    [Fact]
    public void Opening_a_cluster_shows_its_kinds_with_counts_and_a_kind_lists_its_resources()
    {
        var screen = Open();
        screen.WaitForAssertion(() => Assert.Matches(@"^\d+$", Node(screen, "Pods").QuerySelector(".tree-node-hint")?.TextContent.Trim() ?? ""), TimeSpan.FromSeconds(20));

        Node(screen, "Pods").DoubleClick();
        screen.WaitForAssertion(() => Assert.Contains("web-6d8f7c9b5-x2k9p", screen.Markup), TimeSpan.FromSeconds(10));
    }

    /// <summary>The resources tree's entry labelled <paramref name="label"/>.</summary>
    static AngleSharp.Dom.IElement Node(IRenderedComponent<ClusterScreen> screen, string label) =>
        screen.FindAll("[role=treeitem]").First(node => node.QuerySelector(".tree-node-label")?.TextContent.Trim() == label);

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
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
