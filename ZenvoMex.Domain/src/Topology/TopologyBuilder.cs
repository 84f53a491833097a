/*
 * Turns a snapshot of a Kubernetes cluster inspection into a graph of resources and their
 * relationships. Whole walks the inspection in a fixed order (workloads, jobs, replica sets,
 * claims, pods, services, ingresses, autoscalers, network policies) and feeds a private Drawing
 * accumulator. Drawing only ties edges between nodes it already holds, so a kind can link only to
 * kinds drawn before it. Build returns that graph for one namespace or for all. Around returns the
 * neighbourhood of one resource within the cluster-wide graph. Both results pass through Limited,
 * which caps the node count.
 */
using System.Linq;
using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Domain.Topology;

/// <summary>
/// Draws the topology out of an already-built inspection.
/// </summary>
public sealed class TopologyBuilder
{
    /// <summary>
    /// Most nodes a returned graph keeps; the nodes dropped beyond it are counted into
    /// TopologyGraph.Left.
    /// </summary>
    public const int Limit = 400;
    /// <summary>
    /// Hop count Around uses when no depth is given.
    /// </summary>
    public const int DefaultDepth = 2;

    /// <summary>
    /// Container waiting reasons that make a pod Failing whatever its phase; the match is ordinal,
    /// so case must agree exactly.
    /// </summary>
    private static readonly IReadOnlySet<string> Failures = new HashSet<string>(StringComparer.Ordinal)
    {
        "CrashLoopBackOff", "ImagePullBackOff", "ErrImagePull", "CreateContainerConfigError",
    };

    private readonly ClusterInspection _inspection;
    private readonly TopologyOptions _options;

    /// <summary>
    /// Neither argument is checked here; both are read again on every Build and Around call.
    /// </summary>
    public TopologyBuilder(ClusterInspection inspection, TopologyOptions options)
    {
        _inspection = inspection;
        _options = options;
    }

    /// <summary>
    /// The relationships of <paramref name="namespace"/> — or of the cluster
    /// when it is <see langword="null"/>.
    /// </summary>
    public TopologyGraph Build(string? @namespace) => Limited(Whole(@namespace));

    /// <summary>
    /// Only what is connected to <paramref name="resource"/>, <paramref name="depth"/>
    /// relationships away, whichever direction they point.
    /// </summary>
    public TopologyGraph Around(TopologyResource resource, int depth = DefaultDepth)
    {
        ArgumentNullException.ThrowIfNull(resource);
        // A depth of zero is allowed and yields just the resource's own node, with no edges.
        ArgumentOutOfRangeException.ThrowIfNegative(depth);

        // The neighbourhood is always cut from the cluster-wide graph. Node and PersistentVolume
        // resources have no namespace, so a walk can cross namespaces through a shared node or
        // volume.
        var graph = Whole(null);

        // A pod that was rolled into a group is looked for through that group.
        if (graph.Nodes.All(node => node.Resource != resource))
        {
            // With pod grouping on, a plain Pod resource is never a node itself, so it is mapped
            // to the PodGroup that lists its name; any other missing resource gives an empty
            // graph.
            var grouped = GroupOf(graph, resource);
            if (grouped is null)
            {
                return TopologyGraph.Empty;
            }

            resource = grouped;
        }

        // Each edge is entered in both directions, so the lookup gives neighbours regardless of
        // which way the edge points; an unknown key yields an empty sequence rather than failing.
        var neighbours = graph.Edges
            .SelectMany(edge => new[] { (edge.From, edge.To), (edge.To, edge.From) })
            .ToLookup(pair => pair.Item1, pair => pair.Item2);

        // Breadth-first walk: reached holds every resource seen so far, and ring is the frontier
        // of the latest hop.
        var reached = new HashSet<TopologyResource> { resource };
        var ring = new List<TopologyResource> { resource };
        // The loop stops early once a hop finds nothing new. For example, at depth 2 from a
        // Service, hop 0 reaches its pods and hop 1 reaches their owners, claims and nodes.
        for (var hop = 0; hop < depth && ring.Count > 0; hop++)
        {
            // reached.Add doubles as the filter: it returns false for anything already seen,
            // including a duplicate within the same ring. ToList forces that lazy filter before
            // the next hop reads ring.
            ring = ring
                .SelectMany(each => neighbours[each])
                .Where(reached.Add)
                .ToList();
        }

        // A bounded query is already small, but it still goes through the same
        // ceiling.
        return Limited(new TopologyGraph
        {
            Nodes = [.. graph.Nodes.Where(node => reached.Contains(node.Resource))],
            Edges = [.. graph.Edges.Where(edge => reached.Contains(edge.From) && reached.Contains(edge.To))],
        });
    }

    /// <summary>
    /// Only a Pod maps to a group. The first PodGroup in the same namespace whose PodNames contain
    /// the pod's name, compared ordinally, is returned; otherwise null.
    /// </summary>
    private static TopologyResource? GroupOf(TopologyGraph graph, TopologyResource resource)
    {
        if (resource.Kind != "Pod")
        {
            return null;
        }

        return graph.Nodes
            .FirstOrDefault(node => node.Resource.Kind == "PodGroup"
                && node.Resource.Namespace == resource.Namespace
                && node.PodNames.Contains(resource.Name, StringComparer.Ordinal))
            ?.Resource;
    }

    /// <summary>
    /// The first <see cref="Limit"/> nodes by how connected they are, with
    /// ties broken by position, kept in the order they were drawn.
    /// </summary>
    private static TopologyGraph Limited(TopologyGraph graph)
    {
        // At or under the cap the graph comes back untouched, with Left unchanged.
        if (graph.Nodes.Count <= Limit)
        {
            return graph;
        }

        // Degree is the number of edge ends touching a resource. A node with no edges is absent
        // from this dictionary and counts as 0 through GetValueOrDefault.
        var degrees = graph.Edges
            .SelectMany(edge => new[] { edge.From, edge.To })
            .GroupBy(resource => resource)
            .ToDictionary(group => group.Key, group => group.Count());

        // Nodes are ranked by degree, highest first, with ties going to the earlier-drawn node.
        // The top Limit are kept, then re-sorted by index to restore drawing order. With 402
        // nodes, the two least connected are dropped, and among equals the latest drawn go first.
        var nodes = graph.Nodes
            .Select((node, index) => (node, index))
            .OrderByDescending(each => degrees.GetValueOrDefault(each.node.Resource))
            .ThenBy(each => each.index)
            .Take(Limit)
            .OrderBy(each => each.index)
            .Select(each => each.node)
            .ToList();

        // Only edges whose both ends survived are kept.
        var resources = nodes.Select(node => node.Resource).ToHashSet();
        // Left adds this trim to any earlier count: 450 nodes leave Left raised by 50.
        return new TopologyGraph
        {
            Nodes = nodes,
            Edges = [.. graph.Edges.Where(edge => resources.Contains(edge.From) && resources.Contains(edge.To))],
            Left = graph.Left + graph.Nodes.Count - Limit,
        };
    }

    private TopologyGraph Whole(string? @namespace)
    {
        // A null namespace matches every namespace.
        bool inside(string space) => @namespace is null ? true : space == @namespace;
        // Drawing dedupes nodes by resource, so a later Add of the same resource keeps the first
        // health it was given.
        var graph = new Drawing();

        // Workloads go first so replica sets, pods and autoscalers drawn later can find them
        // through Holds.
        foreach (var workload in _inspection.Workloads.Where(each => inside(each.Namespace)))
        {
            graph.Add(TopologyResource.Of(workload.Kind, workload.Namespace, workload.Name), HealthOf(workload));
        }

        foreach (var job in _inspection.Jobs.Where(each => inside(each.Namespace)))
        {
            var resource = TopologyResource.Of("Job", job.Namespace, job.Name);
            graph.Add(resource, HealthOf(job));
            // The CronJob node comes from the workloads loop; if it was not drawn, Tie silently
            // skips the edge.
            if (job.CronJob is { } cronJob)
            {
                graph.Tie(TopologyResource.Of("CronJob", job.Namespace, cronJob), resource, TopologyRelation.Owns);
            }
        }

        var replicaSets = _inspection.ReplicaSets.Where(each => inside(each.Namespace)).ToList();
        // Per (namespace, deployment), the replica set with the highest Revision. A group is never
        // empty, so MaxBy cannot return null; on a tied revision it returns the first one met.
        var current = replicaSets
            .Where(each => each.Deployment is not null)
            .GroupBy(each => (each.Namespace, each.Deployment!))
            .ToDictionary(group => group.Key, group => group.MaxBy(each => each.Revision)!);

        foreach (var replicaSet in replicaSets)
        {
            var resource = TopologyResource.Of("ReplicaSet", replicaSet.Namespace, replicaSet.Name);
            if (replicaSet.Deployment is null)
            {
                // A standalone ReplicaSet's pods get its own name as their
                // owner, so it must be drawn where they can land.
                graph.Add(resource, HealthOf(replicaSet));
                continue;
            }

            // A rolled deployment keeps one ReplicaSet per revision; drawing
            // them all would stack a spine the deployment will not use again.
            if (!_options.ShowReplicaSets || current[(replicaSet.Namespace, replicaSet.Deployment)] != replicaSet)
            {
                continue;
            }

            var deployment = TopologyResource.Of("Deployment", replicaSet.Namespace, replicaSet.Deployment);
            // A replica set whose deployment was not drawn as a workload is skipped as well.
            if (!graph.Holds(deployment))
            {
                continue;
            }

            graph.Add(resource, HealthOf(replicaSet));
            graph.Tie(deployment, resource, TopologyRelation.Owns);
        }

        foreach (var claim in _inspection.Claims.Where(each => inside(each.Namespace)))
        {
            var resource = TopologyResource.Of("PersistentVolumeClaim", claim.Namespace, claim.Name);
            // For a claim, the Bound phase maps to Healthy.
            graph.Add(resource, HealthOf(claim.Phase, ResourceHealth.Healthy));

            if (claim.Volume is { } name)
            {
                // A PersistentVolume has no namespace, so every claim bound to the same volume
                // name shares one node. Its health comes from the inspected volume with that name,
                // or Neutral if there is none.
                var volume = TopologyResource.Of("PersistentVolume", null, name);
                graph.Add(
                    volume,
                    _inspection.Volumes.FirstOrDefault(each => each.Name == name) is { } backing
                        ? HealthOf(backing.Phase, ResourceHealth.Healthy)
                        : ResourceHealth.Neutral);
                graph.Tie(resource, volume, TopologyRelation.Binds);
            }
        }

        // Materialised once because services and network policies filter the same pods again.
        var pods = _inspection.Pods.Where(each => inside(each.Namespace)).ToList();
        // Maps each pod to the node that stands for it, its own or its group's, so later service
        // and policy edges land on the group.
        var owners = new Dictionary<PodInspection, TopologyResource>();
        foreach (var pod in pods)
        {
            var (owner, direct) = OwnersOf(pod, replicaSets, graph);
            var health = HealthOf(pod);
            // Pods whose resolved owner is Deployment "web" all become PodGroup "Deployment/web".
            // A pod without a drawn owner stays individual even when GroupPods is on.
            var resource = _options.GroupPods && owner is not null
                ? TopologyResource.Of("PodGroup", pod.Namespace, $"{owner.Kind}/{owner.Name}")
                : TopologyResource.Of("Pod", pod.Namespace, pod.Name);

            owners[pod] = resource;
            // grouped decides whether the node counts pods and records their names.
            graph.AddPod(resource, health, pod.Name, grouped: resource.Kind == "PodGroup");

            if (direct is not null)
            {
                // direct is the drawn ReplicaSet or the Deployment; repeated ties from pods of one
                // group collapse into one edge.
                graph.Tie(direct, resource, TopologyRelation.Owns);
            }

            TieUses(graph, pod, resource);
        }

        foreach (var service in _inspection.Services.Where(each => inside(each.Namespace)))
        {
            var resource = TopologyResource.Of("Service", service.Namespace, service.Name);
            graph.Add(resource, HealthOf(service));
            // A selectorless service keeps its node but gets no pod edges.
            if (service.Selector.Count == 0)
            {
                continue;
            }

            // A pod matches when every selector label is present with an equal value; extra pod
            // labels do not matter.
            foreach (var pod in pods.Where(each => each.Namespace == service.Namespace
                && service.Selector.All(label => each.Labels.TryGetValue(label.Key, out var value) && value == label.Value)))
            {
                // The pod serves only if some endpoint both names it and is ready.
                var serves = service.Endpoints.Any(endpoint => endpoint.Pod == pod.Name && endpoint.Ready);
                // Counts accumulate per target node: a group of three matched pods, two of them
                // ready, ends with Ready 2 and Total 3.
                graph.Select(resource, owners[pod], serves);
            }
        }

        foreach (var ingress in _inspection.Ingresses.Where(each => inside(each.Namespace)))
        {
            var resource = TopologyResource.Of("Ingress", ingress.Namespace, ingress.Name);
            graph.Add(resource, ResourceHealth.Neutral);
            foreach (var backend in ingress.Backends)
            {
                var service = TopologyResource.Of("Service", ingress.Namespace, backend.Service);
                // A backend naming a service that was not drawn gets no edge, but the ingress
                // itself stays.
                if (graph.Holds(service))
                {
                    graph.Tie(resource, service, TopologyRelation.Routes, backend.Port);
                }
            }
        }

        foreach (var autoscaler in _inspection.Autoscalers.Where(each => inside(each.Namespace)))
        {
            var resource = TopologyResource.Of("HorizontalPodAutoscaler", autoscaler.Namespace, autoscaler.Name);
            // Warning when the autoscaler's Limited condition holds; Healthy otherwise, including
            // when it is absent.
            graph.Add(resource, autoscaler.Limited?.Holds == true ? ResourceHealth.Warning : ResourceHealth.Healthy);
            // Both the target kind and the target name must be present for an edge to be
            // attempted.
            if (autoscaler is { TargetKind: { } targetKind, TargetName: { } targetName })
            {
                var target = TopologyResource.Of(targetKind, autoscaler.Namespace, targetName);
                if (graph.Holds(target))
                {
                    graph.Tie(resource, target, TopologyRelation.Scales);
                }
            }
        }

        if (_options.ShowNetworkPolicies)
        {
            foreach (var policy in _inspection.NetworkPolicies.Where(each => inside(each.Namespace)))
            {
                var resource = TopologyResource.Of("NetworkPolicy", policy.Namespace, policy.Name);
                graph.Add(resource, ResourceHealth.Neutral);
                foreach (var pod in pods.Where(each => each.Namespace == policy.Namespace
                    && policy.PodSelector.Matches(each.Labels)))
                {
                    // The edge goes to owners[pod], so a grouped pod is isolated through its group
                    // node.
                    graph.Tie(resource, owners[pod], TopologyRelation.Isolates);
                }
            }
        }

        return graph.Drawn();
    }

    /// <summary>
    /// The claim, configuration, account and node edges a pod draws — all but
    /// the claims only when the scene was asked for them.
    /// </summary>
    private void TieUses(Drawing graph, PodInspection pod, TopologyResource resource)
    {
        // Claim edges are drawn whatever the options. A claim seen by the claims loop keeps its
        // phase health, because Add does not overwrite; an uninspected claim gets a Neutral node.
        foreach (var claim in pod.Claims)
        {
            var target = TopologyResource.Of("PersistentVolumeClaim", pod.Namespace, claim);
            graph.Add(target, ResourceHealth.Neutral);
            graph.Tie(resource, target, TopologyRelation.Mounts);
        }

        if (_options.ShowConfiguration)
        {
            foreach (var target in pod.ConfigMaps
                .Select(name => TopologyResource.Of("ConfigMap", pod.Namespace, name))
                .Concat(pod.Secrets.Select(name => TopologyResource.Of("Secret", pod.Namespace, name))))
            {
                graph.Add(target, ResourceHealth.Neutral);
                graph.Tie(resource, target, TopologyRelation.Mounts);
            }
        }

        if (_options.ShowServiceAccounts && pod.ServiceAccount is { } serviceAccount)
        {
            var target = TopologyResource.Of("ServiceAccount", pod.Namespace, serviceAccount);
            graph.Add(target, ResourceHealth.Neutral);
            graph.Tie(resource, target, TopologyRelation.RunsAs);
        }

        if (_options.ShowNodes && pod.Node is { } name)
        {
            // A Node has no namespace, so every pod on the same machine ties to one shared node,
            // in any namespace.
            var node = TopologyResource.Of("Node", null, name);
            graph.Add(
                node,
                _inspection.Nodes.FirstOrDefault(each => each.Name == name) is { } inspected
                    ? HealthOf(inspected)
                    : ResourceHealth.Neutral);
            graph.Tie(resource, node, TopologyRelation.RunsOn);
        }
    }

    /// <summary>
    /// The reachable owner of a pod — and, kept apart because a group is
    /// decided by it, the owner that was drawn if one was: a standalone
    /// ReplicaSet, which is its own owner and has no deployment to resolve to.
    /// </summary>
    private (TopologyResource? Owner, TopologyResource? Direct) OwnersOf(
        PodInspection pod, IReadOnlyList<ReplicaSetInspection> replicaSets, Drawing graph)
    {
        var owner = pod.Owner;
        // A pod with no owner is neither grouped nor tied to an owner.
        if (owner is null)
        {
            return (null, null);
        }

        var direct = TopologyResource.Of(owner.Kind, pod.Namespace, owner.Name);
        // A ReplicaSet owned by a deployment resolves to that deployment for grouping. The edge
        // goes from the replica set only if it was drawn, otherwise from the deployment. A pod of
        // an old revision therefore gets Deployment as both owner and direct.
        if (owner.Kind == "ReplicaSet" && replicaSets
            .FirstOrDefault(each => each.Namespace == pod.Namespace && each.Name == owner.Name)
            is { Deployment: { } deployment })
        {
            var resource = TopologyResource.Of("Deployment", pod.Namespace, deployment);
            // If the deployment itself was not drawn, the pod is left ungrouped and untied.
            return graph.Holds(resource) ? (resource, graph.Holds(direct) ? direct : resource) : (null, null);
        }

        // Any other owner kind, a standalone ReplicaSet included, counts only when it already has
        // a node.
        return graph.Holds(direct) ? (direct, direct) : (null, null);
    }

    /// <summary>
    /// Whether a pod is failing, judged by its containers' waiting reasons and
    /// last ends before its phase.
    /// </summary>
    private static ResourceHealth HealthOf(PodInspection pod)
    {
        // && binds tighter than ||, so an OOMKilled last termination alone marks the container as
        // failing, without any waiting reason.
        var failing = pod.Containers.Any(container => container.WaitingReason is { } reason && Failures.Contains(reason)
            || container.LastEnd?.Reason == "OOMKilled");
        if (failing)
        {
            return ResourceHealth.Failing;
        }

        // A Running pod that is not ready is Progressing; an unrecognised phase is Neutral.
        return pod.Phase switch
        {
            "Failed" => ResourceHealth.Failing,
            "Succeeded" => ResourceHealth.Healthy,
            "Running" => pod.Ready ? ResourceHealth.Healthy : ResourceHealth.Progressing,
            "Pending" => ResourceHealth.Progressing,
            _ => ResourceHealth.Neutral,
        };
    }

    /// <summary>
    /// CronJobs are always Healthy. Otherwise readiness decides: 3 of 3 is Healthy, 2 of 3
    /// Progressing, and 0 of 0 Healthy.
    /// </summary>
    private static ResourceHealth HealthOf(WorkloadInspection workload) => workload switch
    {
        { Kind: "CronJob" } => ResourceHealth.Healthy,
        { Rollout.Reason: "ProgressDeadlineExceeded" } => ResourceHealth.Failing,
        _ when workload.Ready >= workload.Desired => ResourceHealth.Healthy,
        _ => ResourceHealth.Progressing,
    };

    /// <summary>
    /// Whether anything answers a <c>Service</c> — which only a selected
    /// service can be wrong about, since a selectorless one is a stable name
    /// pointed at an address the cluster learns some other way.
    /// </summary>
    private static ResourceHealth HealthOf(ServiceInspection service) =>
        service.Type == "ExternalName" || service.Selector.Count == 0 || service.ReadyEndpoints != 0
            ? ResourceHealth.Neutral
            : ResourceHealth.Warning;

    /// <summary>
    /// Progressing while there are pods not yet ready.
    /// </summary>
    private static ResourceHealth HealthOf(ReplicaSetInspection replicaSet) =>
        replicaSet.Ready < replicaSet.Desired ? ResourceHealth.Progressing : ResourceHealth.Healthy;

    /// <summary>
    /// Failing once the controller has given up on it, healthy once it has
    /// completed.
    /// </summary>
    private static ResourceHealth HealthOf(JobInspection job) =>
        job.Failure?.Holds == true ? ResourceHealth.Failing
            : job.Completion?.Holds == true ? ResourceHealth.Healthy
                : ResourceHealth.Progressing;

    /// <summary>
    /// Failing when it is not ready, progressing while it takes no new pods.
    /// </summary>
    private static ResourceHealth HealthOf(NodeInspection node) =>
        node.ConditionOf("Ready")?.Holds != true
            ? ResourceHealth.Failing
            : node.Unschedulable ? ResourceHealth.Progressing : ResourceHealth.Healthy;

    /// <summary>
    /// Shared by claims and volumes: Bound and Available map to the health the caller passes;
    /// anything unknown is Neutral.
    /// </summary>
    private static ResourceHealth HealthOf(string phase, ResourceHealth bound) => phase switch
    {
        "Bound" or "Available" => bound,
        "Pending" => ResourceHealth.Progressing,
        "Lost" or "Failed" => ResourceHealth.Failing,
        _ => ResourceHealth.Neutral,
    };

    /// <summary>
    /// Ranks health for worst-of merging; Neutral ranks 0, so any known state replaces it.
    /// </summary>
    private static int Badness(ResourceHealth health) => health switch
    {
        ResourceHealth.Failing => 4,
        ResourceHealth.Warning => 3,
        ResourceHealth.Progressing => 2,
        ResourceHealth.Healthy => 1,
        _ => 0,
    };

    /// <summary>
    /// The nodes and edges accumulated so far — a group accumulates too, as
    /// its pods arrive, and its health is its worst pod's.
    /// </summary>
    private sealed class Drawing
    {
        /// <summary>
        /// Nodes are looked up by resource, while _order keeps first-insertion order, which
        /// Dictionary enumeration does not promise.
        /// </summary>
        private readonly Dictionary<TopologyResource, TopologyNode> _nodes = [];
        private readonly List<TopologyResource> _order = [];
        /// <summary>
        /// Edges are keyed by both ends and the relation, so one pair can carry several relations,
        /// but each relation only once; _drawn keeps first-tie order.
        /// </summary>
        private readonly Dictionary<(TopologyResource From, TopologyResource To, TopologyRelation Relation), TopologyEdge> _edges = [];
        private readonly List<(TopologyResource From, TopologyResource To, TopologyRelation Relation)> _drawn = [];

        public bool Holds(TopologyResource resource) => _nodes.ContainsKey(resource);

        /// <summary>
        /// First health wins; repeated adds of the same resource do nothing.
        /// </summary>
        public void Add(TopologyResource resource, ResourceHealth health)
        {
            if (_nodes.TryAdd(resource, new TopologyNode { Resource = resource, Health = health }))
            {
                _order.Add(resource);
            }
        }

        public void AddPod(TopologyResource resource, ResourceHealth health, string name, bool grouped)
        {
            if (_nodes.TryGetValue(resource, out var existing))
            {
                // Records are immutable, so the group node is replaced. Its health becomes the
                // worse of the two: Healthy, then Failing, leaves Failing.
                _nodes[resource] = existing with
                {
                    Pods = existing.Pods + 1,
                    PodNames = [.. existing.PodNames, name],
                    Health = Badness(health) > Badness(existing.Health) ? health : existing.Health,
                };

                return;
            }

            // An individual pod node has a null pod count and no names; only a group records them.
            _nodes[resource] = new TopologyNode
            {
                Resource = resource,
                Health = health,
                Pods = grouped ? 1 : null,
                PodNames = grouped ? [name] : [],
            };

            _order.Add(resource);
        }

        public void Tie(TopologyResource from, TopologyResource to, TopologyRelation relation, string? port = null)
        {
            // Ties to a missing end are dropped silently, which is why Whole adds nodes before
            // anything links to them.
            if (!Holds(from) || !Holds(to))
            {
                return;
            }

            // A repeated tie is ignored, so the port of the first tie is the one kept.
            if (_edges.TryAdd((from, to, relation), new TopologyEdge
            {
                From = from,
                To = to,
                Relation = relation,
                Port = port,
            }))
            {
                _drawn.Add((from, to, relation));
            }
        }

        /// <summary>
        /// Accumulated rather than drawn once, since every pod of a group
        /// counts toward the same edge.
        /// </summary>
        public void Select(TopologyResource service, TopologyResource pod, bool ready)
        {
            // Keyed like Tie's edges, so every pod of a group adds to one Selects edge.
            var key = (service, pod, TopologyRelation.Selects);
            if (!_edges.TryGetValue(key, out var existing))
            {
                existing = new TopologyEdge
                {
                    From = service,
                    To = pod,
                    Relation = TopologyRelation.Selects,
                    Ready = 0,
                    Total = 0,
                };

                // The key is recorded only when first seen, fixing the edge's place in drawing
                // order.
                _drawn.Add(key);
            }

            _edges[key] = existing with
            {
                Ready = existing.Ready + (ready ? 1 : 0),
                Total = existing.Total + 1,
            };
        }

        /// <summary>
        /// Nodes and edges are read back by key at the end, so later group updates are included, in
        /// first-drawn order.
        /// </summary>
        public TopologyGraph Drawn() => new()
        {
            Nodes = [.. _order.Select(resource => _nodes[resource])],
            Edges = [.. _drawn.Select(key => _edges[key])],
        };
    }
}
