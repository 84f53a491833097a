/*
 * Tests the key each kind of session tab builds from what it shows, and that making tabs or
 * sessions with blank or empty values throws.
 */
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Domain.Sessions;
using ZenvoMex.Domain.Timeline;
using ZenvoMex.Domain.Topology;

namespace ZenvoMex.Domain.Tests;

public sealed class SessionTabTests
{
    [Fact]
    public void Each_tab_keys_what_it_shows_and_refuses_blank_values()
    {
        var dashboard = Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e");
        var id = Guid.Parse("7c9e6679-7425-40de-944b-e07fc1f90ae7");
        // Keys join their parts with fixed separators: a resource is
        // apiVersion/Kind:namespace/name, with an empty namespace for a cluster-scoped node; guids
        // use the hyphenated lower-case form; and a timeline with no resource is just "timeline".
        var tabs = new (TelnerixTab Tab, string Key)[]
        {
            (TelnerixTab.Overview, "overview"),
            (TelnerixTab.OfKind("Pods"), "Pods"),
            (TelnerixTab.OfResource("apps/v1", "Deployment", "default", "web"), "apps/v1/Deployment:default/web"),
            (new ManifestSessionTab { ApiVersion = "v1", Kind = "Node", Name = "worker" }, "v1/Node:/worker"),
            (TelnerixTab.OfMetrics("Deployment", "default", "web"), "metrics:Deployment:default/web"),
            (TelnerixTab.OfDashboard(dashboard), "dashboard:0f8fad5b-d9cb-469f-a165-70867728950e"),
            (new NewManifestSessionTab { Id = id, Kind = "ConfigMap", Yaml = "" }, "new:7c9e6679-7425-40de-944b-e07fc1f90ae7"),
            (TelnerixTab.OfTimeline(null!, UsageWindow.OneHour, null, TimelineFilters.Default), "timeline"),
            (TelnerixTab.OfTimeline(TimelineResource.Of("Pod", "default", "p"), UsageWindow.OneHour, null, TimelineFilters.Default), "timeline:Pod:default/p"),
            (TelnerixTab.OfTopology(TopologyResource.Of("Node", null, "n1"), TopologyOptions.Default, false), "topology:Node:/n1"),
        };

        // Each tab's Key is compared with the expected text in the table.
        Assert.All(tabs, each => Assert.Equal(each.Key, each.Tab.Key));
        // A blank kind is refused.
        Assert.Throws<ArgumentException>(() => TelnerixTab.OfResource("v1", " ", "default", "p"));
        // Guid.Empty is refused as a dashboard id.
        Assert.Throws<ArgumentException>(() => TelnerixTab.OfDashboard(Guid.Empty));
        // Even through a with expression, a null namespace throws, so the check runs when the
        // property is set.
        Assert.Throws<ArgumentNullException>(() => TelnerixSession.Fresh with { Namespace = null! });
        Assert.Equal("web", NamespaceChoice.Named("web").Name);
    }
}
