/*
 * These tests check the topology and timeline queries against the shared cluster. The namespace
 * test reads the relations in shop as text and then narrows to one service with a depth of 1,
 * which leaves only its direct neighbour. The timeline test reuses one two-hour query and polls it
 * through UntilAsync until the background recorder shows what is awaited. It first waits for
 * events already in the cluster, then creates a pod and deletes it, and waits for each change to
 * appear.
 */
using ZenvoMex.Application.Resources;
using ZenvoMex.Application.Timeline;
using ZenvoMex.Application.Topology;
using ZenvoMex.Contracts.Timeline;
using ZenvoMex.Contracts.Topology;

namespace ZenvoMex.Gateway.Tests;

/// <summary>How a namespace's resources relate, and what happened in the cluster over a window.</summary>
[Collection(nameof(TheCluster))]
public sealed class TopologyTests
{
    private const string Context = TheCluster.Context;

    [Fact]
    public async Task ANamespacesTopologyRelatesItsResourcesAndOneResourcesTopologyKeepsToItsNeighbours()
    {
        await using var program = await TheProgram.ConnectedAsync();
        var shop = await program.Dispatcher.QueryAsync(new GetTopology { Context = Context, Namespace = "shop" });
        // Each edge is flattened to "Kind/Name Relation Kind/Name" text; a pod group's name
        // carries its owner, which gives strings such as "PodGroup/Deployment/web".
        var relations = shop.Edges.Select(edge => $"{edge.From.Kind}/{edge.From.Name} {edge.Relation} {edge.To.Kind}/{edge.To.Name}").ToList();
        Assert.Contains("Ingress/shop Routes Service/web", relations);
        Assert.Contains("Service/web Selects PodGroup/Deployment/web", relations);
        Assert.Contains("Deployment/web Owns PodGroup/Deployment/web", relations);
        Assert.Contains("HorizontalPodAutoscaler/web Scales Deployment/web", relations);
        Assert.Contains("PodGroup/StatefulSet/db Mounts PersistentVolumeClaim/data-db-0", relations);
        // Nodes are limited to the asked namespace, so nothing from monitoring appears even where
        // it might relate.
        Assert.DoesNotContain(shop.Nodes, node => node.Resource.Namespace == "monitoring");

        var db = new TopologyResourceView { Kind = "Service", Namespace = "shop", Name = "db" };
        // The focus is the db service, and a depth of 1 keeps only the nodes one edge away from
        // it.
        var around = await program.Dispatcher.QueryAsync(new GetTopology { Context = Context, Namespace = "shop", Focus = db, Depth = 1 });
        // Ordinal order puts "StatefulSet/db" before "db" because uppercase 'S' sorts below
        // lowercase 'd'; the first name is the pod group's, and the second is the service's.
        Assert.Equal(["StatefulSet/db", "db"], around.Nodes.Select(node => node.Resource.Name).Order(StringComparer.Ordinal));
        Assert.Equal(TopologyRelation.Selects, Assert.Single(around.Edges).Relation);
    }

    [Fact]
    public async Task TheTimelineOfAWindowHoldsTheClustersEventsAndTheChangesSeenSinceItOpened()
    {
        await using var program = await TheProgram.ConnectedAsync();
        // The same query object is reused by every poll, so the window's start stays fixed two
        // hours before the test began.
        var window = new GetTimeline { Context = Context, From = DateTimeOffset.UtcNow.AddHours(-2) };
        // A BackOff entry showing up means the recorder has caught up with the cluster's events,
        // so the later checks can rely on this snapshot.
        var before = await UntilAsync(entries => entries.Any(entry => entry.Reason == "BackOff"));
        Assert.Contains(before, entry => (entry.Kind, entry.Resource.Name, entry.Reason) == (TimelineEntryKind.NodeCondition, "node-b", "MemoryPressure"));
        Assert.DoesNotContain(before, entry => entry.Resource.Kind == "Job");

        var pod = "apiVersion: v1\nkind: Pod\nmetadata:\n  name: timeline-probe\nspec:\n  containers:\n  - name: probe\n    image: registry.example.test/probe:1\n";
        // The pod goes into shop, and its creation and deletion are both expected to come back as
        // timeline entries.
        Assert.Null((await program.Dispatcher.SendAsync(new CreateResourceFromManifest { Context = Context, Namespace = "shop", Yaml = pod })).Refusal);
        await UntilAsync(entries => entries.Any(entry => (entry.Kind, entry.Resource.Name) == (TimelineEntryKind.PodCreated, "timeline-probe")));
        Assert.Null((await program.Dispatcher.SendAsync(new DeleteResource { Context = Context, Kind = "Pods", Namespace = "shop", Name = "timeline-probe" })).Refusal);
        await UntilAsync(entries => entries.Any(entry => (entry.Kind, entry.Resource.Name) == (TimelineEntryKind.PodDeleted, "timeline-probe")));

        // The recorder follows the cluster on its own, so the window is read until it holds what is awaited.
        async Task<IReadOnlyList<TimelineEntryView>> UntilAsync(Func<IReadOnlyList<TimelineEntryView>, bool> holds)
        {
            for (var tries = 0; ; tries++)
            {
                var entries = (await program.Dispatcher.QueryAsync(window)).Entries;
                // Holds is evaluated once more on return. After 101 reads, spaced by 100 delays of
                // 100 ms, which is about ten seconds, the loop throws instead of returning.
                if (holds(entries) || tries == 100) return holds(entries) ? entries : throw new TimeoutException("the timeline never held it");
                await Task.Delay(100);
            }
        }
    }
}
