/*
 * Tests TopologyBuilder on one namespace. Pods are gathered into a PodGroup under the Deployment
 * that owns their ReplicaSet, or under the ReplicaSet when no Deployment owns it, and the owned
 * ReplicaSets are not shown themselves. A service's Selects edge counts ready endpoints against
 * the pods it selects. Around walks a resource's neighbours to a given depth.
 */
using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Resources;
using ZenvoMex.Domain.Topology;

namespace ZenvoMex.Domain.Tests;

public sealed class TopologyTests
{
    static readonly DateTimeOffset Created = new(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Every pod is labelled app=web, owned by a ReplicaSet and has one container.
    /// </summary>
    static PodInspection Pod(string name, string replicaSet, bool ready = true, string? waiting = null, string? node = null) => new()
    {
        Namespace = "app", Name = name, CreatedAt = Created, Phase = "Running", Ready = ready, Node = node,
        Labels = new Dictionary<string, string> { ["app"] = "web" },
        Owner = new OwnerInspection { Kind = "ReplicaSet", Name = replicaSet },
        Containers = [new() { Name = "c", WaitingReason = waiting }],
    };

    [Fact]
    public void Pods_are_grouped_under_their_owner_and_selected_by_services()
    {
        // web-2 holds both web pods and web-1 holds none; p3 has no labels, so the service does
        // not select it.
        var inspection = new ClusterInspection
        {
            Workloads = [new() { Kind = "Deployment", Namespace = "app", Name = "web", CreatedAt = Created, Desired = 2, Ready = 1 }],
            ReplicaSets =
            [
                new() { Namespace = "app", Name = "web-1", Deployment = "web", Revision = 1 },
                new() { Namespace = "app", Name = "web-2", Deployment = "web", Revision = 2 },
                new() { Namespace = "app", Name = "solo", Desired = 1, Ready = 1 },
            ],
            Pods = [Pod("p1", "web-2", node: "n1"), Pod("p2", "web-2", ready: false, waiting: "CrashLoopBackOff"), Pod("p3", "solo") with { Labels = new Dictionary<string, string>() }],
            Services = [new() { Namespace = "app", Name = "svc", Type = "ClusterIP", Selector = new Dictionary<string, string> { ["app"] = "web" }, Endpoints = [new() { Pod = "p1", Ready = true }] }],
        };
        // ShowNodes adds a node for each node name the pods carry, and only p1 has one.
        var builder = new TopologyBuilder(inspection, TopologyOptions.Default with { ShowNodes = true });

        var graph = builder.Build("app");

        // A group's name is the owner's Kind/name.
        var web = TopologyResource.Of("PodGroup", "app", "Deployment/web");
        var group = Assert.Single(graph.Nodes, node => node.Resource == web);
        // One pod waiting in CrashLoopBackOff makes the whole group failing.
        Assert.Equal((2, ResourceHealth.Failing), (group.Pods!.Value, group.Health));
        Assert.Contains(graph.Nodes, node => node.Resource == TopologyResource.Of("PodGroup", "app", "ReplicaSet/solo"));
        Assert.Equal(["n1"], graph.Nodes.Where(node => node.Resource.Kind == "Node").Select(node => node.Resource.Name));
        // The ReplicaSet between the Deployment and its pods is not drawn.
        Assert.DoesNotContain(graph.Nodes, node => node.Resource.Name == "web-2");
        var selects = Assert.Single(graph.Edges, edge => edge.Relation == TopologyRelation.Selects);
        // The service points at the group: p1 is the one ready endpoint out of the two selected
        // pods.
        Assert.Equal((web, 1, 2), (selects.To, selects.Ready!.Value, selects.Total!.Value));
        Assert.Contains(graph.Edges, edge => edge.Relation == TopologyRelation.Owns && edge.From == TopologyResource.Of("Deployment", "app", "web") && edge.To == web);

        var around = builder.Around(TopologyResource.Of("Pod", "app", "p2"), depth: 1);
        // Around p2 at depth 1 reaches the Deployment, the group, node n1 and the service, in this
        // order.
        Assert.Equal(["Deployment", "PodGroup", "Node", "Service"], around.Nodes.Select(node => node.Resource.Kind));
    }
}
