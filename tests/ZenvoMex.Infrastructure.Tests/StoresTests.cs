/*
 * Checks four readers and stores against files in a temporary folder or against inline JSON:
 * merging kubeconfig files named in KUBECONFIG, finding suppressions kept per context on disk,
 * parsing Prometheus query answers, and the round trip of a saved editor session through the
 * program's dispatcher. xUnit builds a new instance for each test, so each test gets its own
 * folder from the field initializer, and Dispose removes it afterwards. Write and Folder are the
 * shared helpers. Write puts the kubeconfig header in front of each body, and Folder hands the
 * temporary path to services that ask for an IAppDataFolder.
 */
using System.Text.Json;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Sessions;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using ZenvoMex.Application.DependencyInjection;
using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Sessions;
using ZenvoMex.Infrastructure.DependencyInjection;
using ZenvoMex.Infrastructure.Analysis;
using ZenvoMex.Infrastructure.Kubernetes;
using ZenvoMex.Infrastructure.Prometheus;

namespace ZenvoMex.Infrastructure.Tests;

/// <summary>What is read from files and from Prometheus's answers.</summary>
public sealed class StoresTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("zenvomex-tests").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public async Task KubeconfigFilesMergeWithTheFirstFileWinning()
    {
        // The first file leaves current-context empty and defines cluster shared and user me with
        // token a. The second names context two, defines shared and me again with other values,
        // and adds cluster own.
        var first = Write("first", "current-context: \"\"\nclusters: [{name: shared, cluster: {server: \"https://first:6443\"}}]\nusers: [{name: me, user: {token: a}}]\ncontexts: [{name: one, context: {cluster: shared, user: me}}]\n");
        var second = Write("second", "current-context: two\nclusters: [{name: shared, cluster: {server: \"https://second:6443\"}}, {name: own, cluster: {server: \"https://own:6443\"}}]\nusers: [{name: me, user: {token: b}}]\ncontexts: [{name: two, context: {cluster: own, user: me}}]\n");
        // Only KUBECONFIG gets an answer: both paths, in this order, joined by the platform's path
        // separator. Every other variable looks unset.
        var kubeconfig = new Kubeconfig(name => name == "KUBECONFIG" ? first + Path.PathSeparator + second : null!);

        var merged = await kubeconfig.MergedAsync(default);

        // The empty current-context of the first file does not win, so the merged value comes from
        // the second file.
        Assert.Equal("two", merged.CurrentContext);
        // shared keeps the first file's server and own is added from the second, which leaves two
        // clusters in first-seen order.
        Assert.Equal(["https://first:6443", "https://own:6443"], merged.Clusters.Select(cluster => cluster.ClusterEndpoint.Server));
        // Both files name user me, so one entry remains, and it carries the first file's token.
        Assert.Equal("a", Assert.Single(merged.Users).UserCredentials.Token);
        Assert.Equal(["one", "two"], merged.Contexts.Select(context => context.Name));
    }

    [Fact]
    public async Task SuppressionsAreKeptPerContextAndDeleted()
    {
        var folder = new Folder(_folder);
        var suppression = new FindingSuppression { Rule = "pod-crash-loop", Resource = new() { Kind = "Pod", Namespace = "default", Name = "web" }, At = DateTimeOffset.UnixEpoch };
        var store = new AnalysisSuppressionsFile(folder, TimeProvider.System, NullLogger<AnalysisSuppressionsFile>.Instance);
        // ChangeAsync hands the lambda the current set for context prod and keeps the set the
        // lambda returns.
        await store.ChangeAsync("prod", all => all.With(suppression), default);

        // A second instance over the same folder shows that the suppression was written to disk.
        var reread = new AnalysisSuppressionsFile(folder, TimeProvider.System, NullLogger<AnalysisSuppressionsFile>.Instance);
        Assert.Equal(suppression, Assert.Single((await reread.ReadAsync("prod", default)).All));
        // Suppressions are kept apart by context, so another context name sees none.
        Assert.Empty((await reread.ReadAsync("test", default)).All);

        await reread.DeleteAsync("prod", default);
        // A third, new instance reads the folder again, so the deletion is checked on disk as
        // well.
        Assert.Empty((await new AnalysisSuppressionsFile(folder, TimeProvider.System, NullLogger<AnalysisSuppressionsFile>.Instance).ReadAsync("prod", default)).All);
    }

    [Fact]
    public void PrometheusAnswersAreReadWithTheirSamplesAndErrors()
    {
        // Three pairs of Unix seconds and string values. The middle pair has a fractional time and
        // the value NaN.
        var matrix = JsonSerializer.Deserialize("""
            {"status":"success","data":{"resultType":"matrix","result":[
              {"metric":{"node":"a"},"values":[[1700000000,"0.5"],[1700000030.5,"NaN"],[1700000060,"2"]]}]}}
            """, PrometheusJsonContext.Default.PrometheusResponse)!;
        // An error answer carries status, errorType and error, but no data.
        var refused = JsonSerializer.Deserialize("""{"status":"error","errorType":"bad_data","error":"parse error"}""",
            PrometheusJsonContext.Default.PrometheusResponse)!;

        var series = Assert.Single(matrix.Data!.Result);
        Assert.Equal("a", series.Label("node"));
        // A label that the metric lacks reads as null.
        Assert.Null(series.Label("pod"));
        // The expected samples hold only the first and last pairs, with their strings read as 0.5
        // and 2.0 and their seconds as DateTimeOffset values. The middle pair, whose value is NaN,
        // is not among them.
        Assert.Equal(
            [(DateTimeOffset.FromUnixTimeSeconds(1700000000), 0.5), (DateTimeOffset.FromUnixTimeSeconds(1700000060), 2.0)],
            series.Samples());
        // One tuple checks all three fields together, and Data must be null for an error answer.
        Assert.Equal(("error", "parse error", null), (refused.Status, refused.Error, refused.Data));
    }

    [Fact]
    public async Task ASessionsTabsReadBackAsTheKindsOfPageTheyWere()
    {
        // The test supplies only the data folder. Everything else comes from the program's own
        // application and infrastructure registrations.
        var services = new ServiceCollection().AddSingleton<IAppDataFolder>(new Folder(_folder));
        await using var provider = services.AddZenmeViapplication().AddTelnerixInfrastructure().BuildServiceProvider();
        var dispatcher = provider.GetRequiredService<IDispatcher>();
        // Three tabs of different kinds: the overview, a list of one kind, and one resource
        // addressed by API version, kind, namespace and name.
        TelnerixTab[] tabs = [TelnerixTab.Overview, TelnerixTab.OfKind("Deployment"), TelnerixTab.OfResource("v1", "ConfigMap", "shop", "settings")];
        // One group holds the three tabs, with the Deployment tab selected by its key. The other
        // arguments to Of are not checked below.
        var session = TelnerixSession.Fresh with { Editor = EditorSession<TelnerixTab>.Of([EditorTabGroup<TelnerixTab>.Of(tabs, tabs[1].Key)], 0, EditorSplitOrientation.Side, true) };

        // The session is saved and read back through the dispatcher under the same name, so each
        // tab must come back as the kind it was saved as.
        await dispatcher.SendAsync(new SaveEditorSession<TelnerixSession>("stand-in", session));
        var read = await dispatcher.QueryAsync(new GetEditorSession<TelnerixSession>("stand-in"));

        var group = Assert.Single(read.Editor.Groups);
        // Equal compares element by element, so both the order and the kind of each tab must
        // survive the round trip.
        Assert.Equal(tabs, group.Tabs);
        Assert.Equal(tabs[1].Key, group.Selected);
    }

    private string Write(string name, string text)
    {
        var path = Path.Combine(_folder, name);
        // Every kubeconfig written here starts with the same apiVersion and kind header.
        File.WriteAllText(path, "apiVersion: v1\nkind: Config\n" + text);
        return path;
    }

    private sealed class Folder(string path) : IAppDataFolder
    {
        public string Path { get; } = path;
    }
}
