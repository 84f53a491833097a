using Jalronor.Sdk.Application.Handlers;

using ZenvoMex.Application.Analysis;
using ZenvoMex.Contracts.Topology;
using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Resources;
using ZenvoMex.Domain.Topology;

namespace ZenvoMex.Application.Topology;

/// <summary>
/// Reads the standing inspection and composes it into a graph, laid out in
/// terms of the kinds an engineer works with.
/// </summary>
internal sealed class GetTopologyHandler(RecentInspections recent)
    : IQueryHandler<GetTopology, TopologyView>
{
    /// <summary>
    /// Throws on a null query before any inspection is read.
    /// </summary>
    public async Task<TopologyView> HandleAsync(
        GetTopology query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // Again asks for a fresh inspection; otherwise the standing one may be reused, so the
        // graph can be as old as the returned time.
        var (inspection, at) = await recent
            .InspectAsync(query.Context, query.Namespace, cancellationToken, query.Again);

        // Options are derived before building, because a focus on a kind that is hidden by default
        // would otherwise leave the focus itself out of the graph.
        var builder = new TopologyBuilder(inspection, OptionsOf(query.Options, query.Focus));

        // With a focus only its neighbourhood up to Depth relations is drawn, and the namespace
        // argument is not passed; without one the whole namespace is composed.
        var graph = query.Focus is { } focus
            ? builder.Around(TopologyResource.Of(focus.Kind, focus.Namespace, focus.Name), query.Depth)
            : builder.Build(query.Namespace);

        // Tagged with the namespace asked for even when the graph is centred on a focus, and with
        // the time the inspection was taken rather than the time of this call.
        return new TopologyView
        {
            Namespace = query.Namespace,
            At = at,
            Nodes = [.. graph.Nodes.Select(node => new TopologyNodeView
            {
                Resource = ViewOf(node.Resource),
                Health = ViewOf(node.Health),
                Pods = node.Pods,
                PodNames = node.PodNames
            })],
            Edges = [.. graph.Edges.Select(edge => new TopologyEdgeView
            {
                From = ViewOf(edge.From),
                To = ViewOf(edge.To),
                Relation = ViewOf(edge.Relation),
                Port = edge.Port,
                Ready = edge.Ready,
                Total = edge.Total
            })],
            Left = graph.Left
        };
    }

    /// <summary>
    /// Asking about a ReplicaSet, Node, ServiceAccount or NetworkPolicy implies
    /// wanting the kind in the graph, and asking about a ConfigMap or Secret
    /// implies wanting the configuration.
    /// </summary>
    private static Domain.Topology.TopologyOptions OptionsOf(
        Contracts.Topology.TopologyOptions options,
        TopologyResourceView? focus) => new()
    {
        GroupPods = options.GroupPods,
        ShowReplicaSets = options.ShowReplicaSets || focus?.Kind == "ReplicaSet",
        ShowNodes = options.ShowNodes || focus?.Kind == "Node",
        ShowServiceAccounts = options.ShowServiceAccounts || focus?.Kind == "ServiceAccount",
        ShowNetworkPolicies = options.ShowNetworkPolicies || focus?.Kind == "NetworkPolicy",
        ShowConfiguration = options.ShowConfiguration
            || focus?.Kind is "ConfigMap" or "Secret"
    };

    /// <summary>
    /// Copies kind, namespace and name only.
    /// </summary>
    private static TopologyResourceView ViewOf(TopologyResource resource) => new()
    {
        Kind = resource.Kind,
        Namespace = resource.Namespace,
        Name = resource.Name
    };

    /// <summary>
    /// Any health this switch does not list is shown as Neutral rather than failing.
    /// </summary>
    private static ZenvoMex.Contracts.Resources.ResourceHealth ViewOf(ResourceHealth health) => health switch
    {
        ResourceHealth.Healthy => Contracts.Resources.ResourceHealth.Healthy,
        ResourceHealth.Warning => Contracts.Resources.ResourceHealth.Warning,
        ResourceHealth.Failing => Contracts.Resources.ResourceHealth.Failing,
        ResourceHealth.Progressing => Contracts.Resources.ResourceHealth.Progressing,
        _ => Contracts.Resources.ResourceHealth.Neutral
    };

    /// <summary>
    /// The contract's relations are the domain's, member by member, so each is mapped by its name.
    /// </summary>
    private static Contracts.Topology.TopologyRelation ViewOf(Domain.Topology.TopologyRelation relation) =>
        Enum.Parse<Contracts.Topology.TopologyRelation>(relation.ToString());
}
