/*
 * These tests check the gateway's pure rules without a cluster: paging of list results, how a
 * watch settles its events, a YAML manifest round trip, and log line parsing. ObservedKind.PageOf
 * turns a list answer into states, a continue token and a version. The watch test feeds raw JSON
 * through PodStates.Watch's reader and then through SettledWatches.Of, which compares each pod's
 * state with the one before it. The manifest test sends a ConfigMap through ManifestReader,
 * ManifestYaml and ManifestJson, and expects the same text back.
 */
using System.Net;
using System.Text.Json;
using ZenvoMex.Application.Logs;
using ZenvoMex.Application.Resources;
using ZenvoMex.Domain.Resources;
using ZenvoMex.Infrastructure.Kubernetes;

namespace ZenvoMex.Infrastructure.Tests;

/// <summary>The gateway's rules that need no cluster: pages, watch events, manifests and log lines.</summary>
public sealed class GatewayRulesTests
{
    [Fact]
    public void APageEndsOnAnEmptyContinueAndKeepsTheListingsVersion()
    {
        var last = ObservedKind.PageOf<k8s.Models.V1NodeList, k8s.Models.V1Node>(
            new() { Metadata = new() { ContinueProperty = "", ResourceVersion = "42" }, Items = [Node("a")] }, ObservedStates.Of);
        var more = ObservedKind.PageOf<k8s.Models.V1NodeList, k8s.Models.V1Node>(
            new() { Metadata = new() { ContinueProperty = "next", ResourceVersion = "42" }, Items = [Node("a"), Node("b")] }, ObservedStates.Of);

        // An empty continue token becomes null, which ends the paging, while the listing's
        // ResourceVersion is kept either way.
        Assert.Equal((null, "42", 1), (last.Continue, last.Version, last.States.Count));
        Assert.Equal(("next", 2), (more.Continue, more.States.Count));
    }

    [Fact]
    public async Task AWatchPassesChangesOnAndTurnsRedeliveriesIntoBookmarks()
    {
        // The watch starts from version "1", and its reader turns each raw JSON object and event
        // kind into a ResourceEvent.
        var read = PodStates.Watch("1").Read;
        var events = new[]
        {
            await read(ResourceEventKind.Added, Pod("Pending", "2"), default),
            await read(ResourceEventKind.Modified, Pod("Pending", "3"), default),
            await read(ResourceEventKind.Modified, Pod("Running", "4"), default),
            await read(ResourceEventKind.Bookmark, Pod("Running", "5"), default),
        };

        var settled = new List<ResourceEvent>();
        // OfType drops any null event. The pod's phase is the state that is compared, so a
        // modification that leaves the state unchanged is not passed on as a change.
        await foreach (var each in SettledWatches.Of(events.OfType<ResourceEvent>().ToAsyncEnumerable(), snapshot => PodState.Of((PodSnapshot)snapshot), default))
        {
            settled.Add(each);
        }

        Assert.Equal(
            [ResourceEventKind.Added, ResourceEventKind.Bookmark, ResourceEventKind.Modified, ResourceEventKind.Bookmark],
            settled.Select(each => each.Kind));
        Assert.Equal(["2", "3", "4", "5"], settled.Select(each => each.Version));
        Assert.Equal("Running", ((PodSnapshot)settled[2].Snapshot!).Phase);
    }

    [Fact]
    public void AManifestReadsAndWritesBackTheSameYaml()
    {
        // The closing quotes set the indentation that the raw string strips, so the text starts at
        // apiVersion and ends without a newline.
        const string yaml = """
            apiVersion: v1
            kind: ConfigMap
            metadata:
              name: settings
              namespace: default
            data:
              port: "8080"
              debug: "true"
              greeting: hello world
            """;

        var manifest = new ManifestReader().Read(yaml).Manifest!;

        // The written YAML ends in a newline that the literal lacks, which is why one is added
        // before comparing.
        Assert.Equal(yaml + "\n", ManifestYaml.Of(manifest.Body));
        // The same document through the JSON the cluster is sent and answers with.
        Assert.Equal(yaml + "\n", ManifestYaml.Of(ManifestJson.Of(manifest.Body)));

        // A plain value that only starts like a hex number stays the text it is.
        var commit = new ManifestReader().Read(yaml + "\n  commit: 0x5f3c9a1e2b4d6f8a0c1e3a5b").Manifest!;
        Assert.Equal("0x5f3c9a1e2b4d6f8a0c1e3a5b", ManifestJson.Of(commit.Body).GetProperty("data").GetProperty("commit").GetString());
    }

    [Fact]
    public void ALogLineLosesItsStampAndARefusalSaysWhy()
    {
        var stamped = PodLogs.LineOf("2024-05-01T10:00:00.123456789Z took 3 s", timestamps: true);
        var plain = PodLogs.LineOf("no stamp here", timestamps: true);

        // The nine fractional digits keep only their first seven, which is 1234567 ticks of 100 ns
        // each, and the stamp and the space after it are cut from the text.
        Assert.Equal(("took 3 s", new DateTimeOffset(2024, 5, 1, 10, 0, 0, TimeSpan.Zero).AddTicks(1234567)), (stamped.Text, stamped.At));
        Assert.Equal(("no stamp here", (DateTimeOffset?)null), (plain.Text, plain.At));
        // The status code alone doesn't decide the kind: a Bad Request whose message says the
        // container is waiting to start is read as NotStarted.
        Assert.Equal(PodLogEntryKind.NotStarted, PodLogs.RefusalOf(HttpStatusCode.BadRequest, "container \"app\" is waiting to start").Kind);
        Assert.Equal(PodLogEntryKind.NotFound, PodLogs.RefusalOf(HttpStatusCode.NotFound, "pods \"web\" not found").Kind);
        Assert.Equal(PodLogEntryKind.Forbidden, PodLogs.RefusalOf(HttpStatusCode.Forbidden, "no").Kind);
    }

    private static k8s.Models.V1Node Node(string name) => new() { Metadata = new() { Name = name } };

    /// <summary>
    /// The helper builds a minimal pod as JSON, with just the name, namespace, resourceVersion and
    /// phase that the watch reads.
    /// </summary>
    private static JsonElement Pod(string phase, string version) => JsonSerializer.SerializeToElement(new
    {
        metadata = new { name = "web", @namespace = "default", resourceVersion = version },
        status = new { phase },
    });
}
