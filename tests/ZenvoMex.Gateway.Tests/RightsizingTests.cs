/*
 * These tests drive the connected program only through its dispatcher, against the cluster process
 * that the collection fixture shares. The first test builds a rightsized manifest for the db
 * workload from its recommendation, and then lets another field manager take the CPU request. It
 * then checks that applying the manifest is refused, that a fresh preview names the other manager,
 * and that a force apply with the preview's version writes the recommended value. The second test
 * points the metrics source at a service that is not a Prometheus and expects the usage history to
 * fall back to sampling and to report that Prometheus did not answer.
 */
using System.Text;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Application.Recommendations;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Resources;
using WorkloadReference = ZenvoMex.Domain.Metrics.WorkloadReference;

namespace ZenvoMex.Gateway.Tests;

/// <summary>A recommendation applied over another field manager, and a Prometheus that does not answer.</summary>
[Collection(nameof(TheCluster))]
public sealed class RightsizingTests(TheCluster cluster)
{
    private const string Context = TheCluster.Context;

    [Fact]
    public async Task ARecommendationRefusedOverAFieldAnotherManagerTookIsForcedOverIt()
    {
        await using var program = await TheProgram.ConnectedAsync();
        // Single throws unless exactly one recommendation in shop is named db, so the test depends
        // on the cluster's seeded workloads.
        var db = (await program.Dispatcher.QueryAsync(new GetRecommendations { Context = Context, Namespace = "shop" })).Recommendations.Single(each => each.Name == "db");
        var workload = new WorkloadReference { Kind = db.Kind, Namespace = db.Namespace, Name = db.Name };
        // The manifest is built from db's recommendation alone; its Resource and Yaml are what the
        // first apply sends.
        var rightsized = await program.Dispatcher.QueryAsync(new GetRightsizedManifest { Context = Context, Workload = workload, Containers = [db] });

        // Another manager sets the same request after the recommendation was made.
        using var client = new HttpClient { BaseAddress = new Uri(cluster.Address) };
        client.DefaultRequestHeaders.Authorization = new("Bearer", "stand-in-token");
        // The patch gives the postgres container a 300m CPU request under field manager "other",
        // and force=true in the URL lets it take the field whoever owned it before.
        const string other = "spec:\n  template:\n    spec:\n      containers:\n      - name: postgres\n        resources:\n          requests:\n            cpu: 300m\n";
        using var body = new StringContent("apiVersion: apps/v1\nkind: StatefulSet\nmetadata:\n  name: db\n" + other, Encoding.UTF8, "application/apply-patch+yaml");
        (await client.PatchAsync("/apis/apps/v1/namespaces/shop/statefulsets/db?fieldManager=other&force=true", body)).EnsureSuccessStatusCode();

        // Refused as the window sees it, which then takes the manifest again and forces it over the other manager.
        var refused = await program.Dispatcher.SendAsync(new ApplyResourceManifest { Context = Context, Resource = rightsized.Resource, Yaml = rightsized.Yaml! });
        // Either refusal kind passes; the refusal's message becomes the assertion's failure text.
        Assert.True(refused.Refusal?.Kind is ResourceApplyRefusalKind.Changed or ResourceApplyRefusalKind.Conflict, refused.Refusal?.Message);
        // The manifest is asked for again, so the preview and the force apply work on the resource
        // as it now stands.
        var again = await program.Dispatcher.QueryAsync(new GetRightsizedManifest { Context = Context, Workload = workload, Containers = [db] });
        // The preview lists the fields other managers hold, and its Version is what the force
        // apply must be given.
        var preview = await program.Dispatcher.QueryAsync(new PreviewResourceApplication { Context = Context, Resource = again.Resource, Yaml = again.Yaml! });
        Assert.Contains(preview.Taken, taken => taken.Field.EndsWith("requests.cpu") && taken.Manager == "other");
        Assert.Null((await program.Dispatcher.SendAsync(new ForceApplyResourceManifest { Context = Context, Resource = again.Resource, Yaml = again.Yaml!, Version = preview.Version })).Refusal);
        var manifest = await program.Dispatcher.QueryAsync(new GetResourceManifest { Context = Context, Kind = "StatefulSets", Namespace = "shop", Name = "db" });
        // The recommended millicores must appear with an m suffix, so a recommendation of 250 must
        // read "cpu: 250m".
        Assert.Contains($"cpu: {db.Recommended!.CpuRequestMillicores}m", manifest.Yaml);
    }

    [Fact]
    public async Task AChosenPrometheusThatDoesNotAnswerGivesTheSampledHistoryAndSaysSo()
    {
        await using var program = await TheProgram.ConnectedAsync();
        // The stand-in's service proxy refuses every service that is not a Prometheus.
        var web = new PrometheusEndpointView { Namespace = "shop", Service = "web", Port = "http" };
        // Web is a plain service in shop, so the proxy refuses it and the chosen Prometheus never
        // answers.
        await program.Dispatcher.SendAsync(new ChooseMetricsSource { Context = Context, Source = new MetricsSourceView { Kind = MetricsSourceKind.Prometheus, Prometheus = web } });

        var history = await program.Dispatcher.QueryAsync(new GetUsageHistory { Context = Context, Window = UsageWindow.OneHour });
        // The tuple checks both at once: the source fell back to Sampled, and the unanswered flag
        // is set.
        Assert.Equal((UsageSourceKind.Sampled, true), (history.Source, history.PrometheusUnanswered));
    }
}
