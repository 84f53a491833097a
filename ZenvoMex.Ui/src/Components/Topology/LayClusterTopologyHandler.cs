using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Ui.Components.Graphs;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Contracts.Topology;
using ZenvoMex.Ui.Components.Analysis;
using ZenvoMex.Ui.Components.Metrics;
using Microsoft.Extensions.Localization;
using System.Collections.Frozen;

namespace ZenvoMex.Ui.Components.Topology;

/// <summary>Lays out the drawing of a cluster's topology: its graph, node details and names.</summary>
internal sealed partial class LayClusterTopologyHandler(
    IStringLocalizer<ClusterTopology> text,
    IStringLocalizer<ClusterFindings> findings,
    IStringLocalizer<UsageAmounts> amounts)
    : IQueryHandler<LayClusterTopology, ClusterTopologyDrawing>
{
    /// <summary>What was sampled for one resource: whether anything was, and its CPU and
    /// memory.</summary>
    private readonly record struct Used(bool Measured, long Cpu, long Memory)
    {
        /// <summary>
        /// Measured stays true if either side was sampled, so a sum over several pods counts as
        /// measured when any one of them was, while CPU and memory simply add up.
        /// </summary>
        public Used Plus(Used other)
            => new(Measured || other.Measured, Cpu + other.Cpu, Memory + other.Memory);
    }

    /// <inheritdoc />
    public Task<ClusterTopologyDrawing> HandleAsync(
        LayClusterTopology query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        var previous = query.Previous;
        // The copy stored on the drawing drops Previous, so each drawing keeps only the query that
        // laid it rather than a growing chain of earlier drawings.
        var stored = query with { Previous = null };
        var topology = query.Topology;
        if (topology is null)
        {
            return Task.FromResult(ClusterTopologyDrawing.Before(query.Options, query.Direction)
                with { Selected = query.Selected, Recommendations = query.Recommendations, Of = stored });
        }

        var computed = previous?.Of;

        // The details and names hang on the topology, the analysis and the usage; the graph on
        // the first two and the arrangement, so each is laid again only when one of those changed.
        var graphReused = computed is not null && ReferenceEquals(computed.Topology, topology)
            && ReferenceEquals(computed.Analysis, query.Analysis);
        // Details also fold in usage, so they are reused only when the graph's inputs and the
        // usage object are all the very same instances; equal but rebuilt values still count as
        // changed.
        var detailsReused = graphReused && ReferenceEquals(computed!.Usage, query.Usage);
        var details = detailsReused ? previous!.Details : DetailsOf(topology, query.Analysis, query.Usage);

        // Names come from the details' labels, so they are laid again exactly when the details
        // are.
        var names = detailsReused ? previous!.Names : NamesOf(topology, details);

        // Only the placement depends on the arrangement, so a switch lays the graph again
        // from the same details.
        var graph = (graphReused && computed!.Direction == query.Direction ? previous!.Graph : null)
            ?? GraphOf(topology, details, query.Direction);

        // Gone is set when a resource was focused but the topology came back with no nodes at all.
        return Task.FromResult(new ClusterTopologyDrawing
        {
            Options = query.Options,
            Direction = query.Direction,
            Topology = topology,
            Graph = graph,
            Gone = query.Focus is not null && topology.Nodes.Count == 0,
            Selected = query.Selected,
            Focused = graphReused && Equals(computed!.Focus, query.Focus)
                ? previous!.Focused : FocusedOf(topology, query.Focus),
            Recommendations = query.Recommendations,
            Details = details,
            Names = names,
            Of = stored,
        });
    }

    /// <summary>The resource a node's usage and label are taken from: a pod group's name holds
    /// that resource's kind and name.</summary>
    private static TopologyResourceView TargetOf(TopologyNodeView node)
        => node.Resource.Kind == "PodGroup"
            && node.Resource.Name.Split('/', 2, StringSplitOptions.None) is [var kind, var pod]
            ? new TopologyResourceView { Kind = kind, Namespace = node.Resource.Namespace, Name = pod }
            : node.Resource;

    private FrozenDictionary<string, TopologyNodeDetail> DetailsOf(
        TopologyView topology, ClusterAnalysisView? analysis, ResourceUsageView? usage)
    {
        // Built once per drawing and shared by every node, so a finding is looked up by its
        // resource key rather than by scanning the whole analysis for each node.
        var found = FoundOf(analysis);
        var (pods, others) = UsedOf(usage);
        var amount = new UsageAmounts(amounts);

        // One localised title per rule in the whole drawing, not one per matching node.
        var titles = new Dictionary<string, string>(StringComparer.Ordinal);
        var details = new Dictionary<string, TopologyNodeDetail>(topology.Nodes.Count, StringComparer.Ordinal);
        foreach (var node in topology.Nodes)
        {
            var id = ClusterTopology.IdOf(node.Resource);
            var target = TargetOf(node);
            var collapsed = node.Resource.Kind == "PodGroup";
            // Pods and other resources are kept in separate indexes: a pod is keyed by namespace
            // and name only, anything else by namespace, kind and name. A resource with no entry
            // gets the default, which is unmeasured with zero use.
            var used = target.Kind == "Pod"
                ? pods.GetValueOrDefault((target.Namespace, target.Name))
                : others.GetValueOrDefault((target.Namespace, target.Kind, target.Name));

            // TryAdd keeps the first node for an identity; a later node with the same identity is
            // dropped, so the details never hold more than one entry per identity.
            details.TryAdd(id, new TopologyNodeDetail
            {
                Node = node,
                Id = id,
                Label = target.Name,
                Caption = collapsed
                    ? (node.Pods.GetValueOrDefault() == 1
                        ? text["Topology_PodGroupOne"]
                        : text["Topology_PodGroup", node.Pods.GetValueOrDefault()]).Value
                    : node.Resource.Kind,
                Target = target,
                Findings = FindingsOf(node, found, titles),

                // Only what was actually sampled, so a group of pods that were all gone says
                // nothing rather than that it ran on nothing.
                Usage = used.Measured
                    ? text["Topology_UsageNow", amount.Cores(used.Cpu), amount.Bytes(used.Memory)].Value
                    : null,
                CpuMillicores = used.Measured ? used.Cpu : null,
                MemoryBytes = used.Measured ? used.Memory : null,
            });
        }

        // Frozen because these details are handed on to later drawings and looked up by identity
        // for every node and name.
        return details.ToFrozenDictionary(StringComparer.Ordinal);
    }

    /// <summary>The findings of the analysis that are not ignored, by the resource they are about,
    /// each with its place in the analysis so a merged list can be put back in that order.</summary>
    private static Dictionary<(string Namespace, string Kind, string Name), List<(int Number, FindingView Finding)>> FoundOf(
        ClusterAnalysisView? analysis)
    {
        var index = new Dictionary<(string, string, string), List<(int, FindingView)>>();
        var number = 0;
        foreach (var finding in analysis?.Findings ?? [])
        {
            // The number is counted before ignored findings are skipped, so it stays the finding's
            // place in the full analysis. With three findings of which the second is ignored, the
            // others keep 1 and 3.
            number++;
            if (finding.Ignored is not null)
            {
                continue;
            }

            var key = (finding.Namespace, finding.Kind, finding.Name);
            if (!index.TryGetValue(key, out var at))
            {
                index[key] = at = [];
            }

            at.Add((number, finding));
        }

        return index;
    }

    /// <summary>The findings about this node, for a pod group those about its pods too, in the
    /// order of the analysis, each with its title.</summary>
    private IReadOnlyList<(FindingView Finding, string Title)> FindingsOf(
        TopologyNodeView node,
        Dictionary<(string Namespace, string Kind, string Name), List<(int Number, FindingView Finding)>> found,
        Dictionary<string, string> titles)
    {
        // Without an analysis or with every finding ignored, no node can have findings, so the
        // lookups are skipped.
        if (found.Count == 0)
        {
            return [];
        }

        var all = new List<(int Number, FindingView Finding)>();
        if (found.TryGetValue((node.Resource.Namespace, node.Resource.Kind, node.Resource.Name), out var own))
        {
            all.AddRange(own);
        }

        if (node.Resource.Kind == "PodGroup")
        {
            // Distinct keeps a pod listed twice in a group from contributing its findings twice.
            foreach (var pod in node.PodNames.Distinct(StringComparer.Ordinal))
            {
                if (found.TryGetValue((node.Resource.Namespace, "Pod", pod), out var about))
                {
                    all.AddRange(about);
                }
            }

            // The group's own findings and those of its pods come from separate lists, so they are
            // sorted back into analysis order. A node that is not a group takes one list, which is
            // already in that order.
            all.Sort(static (x, y) => x.Number.CompareTo(y.Number));
        }

        if (all.Count == 0)
        {
            return [];
        }

        var titled = new (FindingView Finding, string Title)[all.Count];
        for (var i = 0; i < all.Count; i++)
        {
            var finding = all[i].Finding;
            if (!titles.TryGetValue(finding.Rule, out var title))
            {
                // The title is looked up once per rule and kept for the rest of the drawing,
                // including for later nodes.
                titles[finding.Rule] = title = ClusterFindings.TitleOf(findings, finding.Rule);
            }

            // A finding about a pod is tagged with the pod's name, so findings in a merged group
            // can be told apart; any other finding is tagged with its container, if it has one.
            var of = finding.Kind == "Pod" ? finding.Name : finding.Container;
            titled[i] = (finding, of is null ? title : text["Topology_FindingOn", title, of]);
        }

        return titled;
    }

    /// <summary>Every node's label with its identity, in the topology's order.</summary>
    private static (string Name, string Id)[] NamesOf(
        TopologyView topology, FrozenDictionary<string, TopologyNodeDetail> details)
    {
        var names = new (string Name, string Id)[topology.Nodes.Count];
        var n = 0;
        foreach (var node in topology.Nodes)
        {
            var id = ClusterTopology.IdOf(node.Resource);
            // Every node was given a detail under its identity, so the lookup can only fail if the
            // details came from a different topology.
            names[n++] = (details[id].Label, id);
        }

        return names;
    }

    /// <summary>The graph of the topology: a node per resource, toned by its health and badged
    /// with its number of findings, and an edge per relationship.</summary>
    private GraphDrawing GraphOf(
        TopologyView topology, FrozenDictionary<string, TopologyNodeDetail> details, GraphDirection direction)
    {
        var nodes = new List<GraphNode>(topology.Nodes.Count);
        foreach (var node in topology.Nodes)
        {
            // The details must have been laid from this same topology, which is why reuse of the
            // graph requires the details to be reused as well.
            var detail = details[ClusterTopology.IdOf(node.Resource)];
            nodes.Add(new GraphNode
            {
                Id = detail.Id,
                Label = detail.Label,
                Caption = detail.Caption,
                Tone = node.Health switch
                {
                    ResourceHealth.Healthy => StatusTone.Success,
                    ResourceHealth.Warning => StatusTone.Warning,
                    ResourceHealth.Failing => StatusTone.Danger,
                    ResourceHealth.Unknown => StatusTone.Info,
                    _ => StatusTone.Neutral,
                },
                Badge = detail.Findings.Count > 0 ? detail.Findings.Count : null,
            });
        }

        var edges = new List<GraphEdge>(topology.Edges.Count);
        foreach (var edge in topology.Edges)
        {
            var from = ClusterTopology.IdOf(edge.From);
            var to = ClusterTopology.IdOf(edge.To);
            edges.Add(new GraphEdge
            {
                Id = $"{from}>{to}>{edge.Relation}",
                From = from,
                To = to,
                Label = LabelOf(edge),
                Dashed = edge.Relation is TopologyRelation.Mounts or TopologyRelation.RunsAs or TopologyRelation.Isolates,
            });
        }

        return GraphDrawing.Of(nodes, edges, direction);
    }

    private string LabelOf(TopologyEdgeView edge)
        => edge.Relation switch
        {
            TopologyRelation.Routes => edge.Port is { } port ? text["Topology_RoutesPort", port].Value : text["Topology_Routes"].Value,
            TopologyRelation.Selects => text["Topology_Selects", edge.Ready.GetValueOrDefault(), edge.Total.GetValueOrDefault()].Value,
            TopologyRelation.Owns => text["Topology_Owns"].Value,
            TopologyRelation.Scales => text["Topology_Scales"].Value,
            TopologyRelation.Mounts => text["Topology_Mounts"].Value,
            TopologyRelation.Binds => text["Topology_Binds"].Value,
            TopologyRelation.RunsAs => text["Topology_RunsAs"].Value,
            TopologyRelation.RunsOn => text["Topology_RunsOn"].Value,
            _ => text["Topology_Isolates"].Value,
        };

    /// <summary>The identity of the node for the focused resource, or of the pod group that holds
    /// it when the pod is not drawn on its own.</summary>
    private static string? FocusedOf(TopologyView topology, TopologyResourceView? focus)
    {
        if (focus is null)
        {
            return null;
        }

        TopologyNodeView? group = null;
        foreach (var node in topology.Nodes)
        {
            // An exact match wins even when a pod group holding the same pod came earlier.
            if (node.Resource == focus)
            {
                return ClusterTopology.IdOf(node.Resource);
            }

            // Only the first group holding the pod is kept, so if pods share a name across groups,
            // the earliest one in the topology order is focused.
            if (group is null && node.Resource.Kind == "PodGroup"
                && node.Resource.Namespace == focus.Namespace
                && node.PodNames.Contains(focus.Name, StringComparer.Ordinal))
            {
                group = node;
            }
        }

        return group is null ? null : ClusterTopology.IdOf(group.Resource);
    }
}
