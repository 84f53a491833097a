/*
 * Answers a timeline query by reading the stored log for one context and narrowing its entries in
 * turn by namespace, time and severity window, entry kind, free text and, when resources are
 * named, by the resources around them. The neighbourhood comes from a one-hop topology over a
 * cluster inspection, plus the ReplicaSets of named Deployments and the Services whose selectors
 * match neighbouring pods. Inspections are taken from the recent cache when fresh, and otherwise
 * fetched at most once per namespace within one query. A limit keeps the newest entries while
 * leaving them in log order, and the result is mapped to contract views.
 */
using System.Collections.Immutable;
using ZenvoMex.Application.Analysis;
using ZenvoMex.Contracts.Timeline;
using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Domain.Timeline;
using ZenvoMex.Domain.Topology;
using Jalronor.Sdk.Application.Handlers;

namespace ZenvoMex.Application.Timeline;

internal sealed class GetTimelineHandler : IQueryHandler<GetTimeline, TimelineView>
{
    private static readonly TopologyOptions TheNeighbours = new() { GroupPods = false, ShowConfiguration = false };

    private ITimelineStore timelineStore;

    private RecentInspections recentInspections;

    public GetTimelineHandler(ITimelineStore store, RecentInspections recent)
    {
        timelineStore = store;
        recentInspections = recent;
    }

    public async Task<TimelineView> HandleAsync(GetTimeline query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        var log = await timelineStore.ReadAsync(query.Context, cancellationToken);
        IEnumerable<TimelineEntry> entries = log.Entries;
        var space = query.Namespace;
        if (space != null)
        {
            // Entries whose resource has no namespace pass any namespace filter.
            entries = entries.Where((entry) => (entry.Resource.Namespace == null) || (entry.Resource.Namespace == space));
        }

        entries = TimelineCut.Of(entries, query.From, query.To, query.Severities);
        if (query.Kinds.Count > 0)
        {
            // Contract kinds are mapped to domain kinds by member name, so a contract name with no
            // domain counterpart makes Enum.Parse throw.
            var kinds = query.Kinds.Select(DomainOf).ToHashSet();
            entries = entries.Where((entry) => kinds.Contains(entry.Kind));
        }

        if (!string.IsNullOrWhiteSpace(query.Text))
        {
            var text = query.Text.Trim();
            entries = entries.Where((entry) => entry.Reason.Contains(text, StringComparison.OrdinalIgnoreCase) || entry.Message.Contains(text, StringComparison.OrdinalIgnoreCase) || entry.Resource.Name.Contains(text, StringComparison.OrdinalIgnoreCase));
        }

        if (query.Resources.Count > 0)
        {
            var (resources, workloads) = await NeighboursAsync(query.Context, query.Resources, cancellationToken);
            // An entry matches through its own resource or through the workload it belongs to.
            entries = entries.Where((entry) => resources.Contains(entry.Resource) || ((entry.Workload != null) && workloads.Contains(entry.Workload)));
        }

        // Materialised once here, so the lazy filters run a single time and the limit can work by
        // position.
        IReadOnlyList<TimelineEntry> kept = [.. entries];
        var limit = query.Limit;
        if (limit.HasValue)
        {
            if (kept.Count > limit.Value)
            {
                // Ranks positions by Start, newest first, with ties going to the later position,
                // and keeps the first limit of them; a negative limit becomes zero and drops every
                // entry. With five entries and a limit of 2, the two latest starts survive.
                var newest = kept.Select((entry, at) => (entry, at)).OrderByDescending((each) => each.entry.Start).ThenByDescending((each) => each.at).Take(Math.Max(0, limit.Value)).Select((each) => each.at).ToHashSet();
                // Filtering by kept position preserves the log order instead of the ranking order.
                kept = [.. kept.Where((_, at) => newest.Contains(at))];
            }
        }

        return new TimelineView { Entries = [.. kept.Select(ViewOf)], Since = log.Since };
    }

    /// <summary>
    /// Returns the asked resources together with their one-hop neighbours, related ReplicaSets and
    /// selecting Services, plus the named workloads, so the handler can match entries against
    /// either set.
    /// </summary>
    private async Task<(HashSet<TimelineResource>, HashSet<WorkloadReference>)> NeighboursAsync(string context, IReadOnlyList<TimelineResourceView> asked, CancellationToken cancellationToken)
    {
        HashSet<TimelineResource> resources = [];
        HashSet<WorkloadReference> workloads = [];
        Dictionary<string, ClusterInspection> inspections = new(StringComparer.Ordinal);
        foreach (var each in asked)
        {
            resources.Add(TimelineResource.Of(each.Kind, each.Namespace, each.Name));
            var inspection = await InspectionOfAsync(context, each.Namespace, inspections, cancellationToken);
            // Depth 1 means direct neighbours only; TheNeighbours keeps pods ungrouped and leaves
            // configuration out.
            var topology = new TopologyBuilder(inspection, TheNeighbours).Around(TopologyResource.Of(each.Kind, each.Namespace, each.Name), 1);
            foreach (var node in topology.Nodes)
            {
                resources.Add(TimelineResource.Of(node.Resource.Kind, node.Resource.Namespace, node.Resource.Name));
            }

            var space = each.Namespace;
            // Resources with no namespace never contribute a workload.
            if ((space != null) && IsWorkload(each.Kind))
            {
                workloads.Add(new WorkloadReference
                {
                    Kind = each.Kind,
                    Namespace = space,
                    Name = each.Name
                });
                // The kind check inside the filter limits ReplicaSet expansion to Deployments; for
                // the other workload kinds no set matches.
                foreach (var set in inspection.ReplicaSets.Where((set) => (set.Namespace == space) && (set.Deployment == each.Name) && (each.Kind == "Deployment")))
                {
                    resources.Add(TimelineResource.Of("ReplicaSet", space, set.Name));
                }
            }

            foreach (var node in topology.Nodes.Where((node) => node.Resource.Kind == "Pod"))
            {
                // Services are looked up for each neighbouring pod, so the Services in front of
                // the asked resource count as related.
                foreach (var service in TheServicesOf(inspection, node.Resource))
                {
                    resources.Add(service);
                }
            }
        }

        return (resources, workloads);
    }

    private static IEnumerable<TimelineResource> TheServicesOf(ClusterInspection inspection, TopologyResource pod)
    {
        var read = inspection.Pods.FirstOrDefault((each) => (each.Namespace == pod.Namespace) && (each.Name == pod.Name));
        if (read == null)
        {
            return [];
        }

        // A Service counts only when its selector is non-empty and each of its labels equals the
        // pod's value for that key; a Service with an empty selector never matches.
        return inspection.Services.Where((service) => (service.Namespace == read.Namespace) && (service.Selector.Count > 0) && service.Selector.All((label) => read.Labels.TryGetValue(label.Key, out var value) && (value == label.Value))).Select((service) => TimelineResource.Of("Service", service.Namespace, service.Name));
    }

    private async Task<ClusterInspection> InspectionOfAsync(string context, string? @namespace, Dictionary<string, ClusterInspection> inspections, CancellationToken cancellationToken)
    {
        // A fresh cluster-wide inspection serves every namespace and bypasses the per-query
        // dictionary.
        var fresh = recentInspections.FreshOf(context, null);
        if (fresh != null)
        {
            return fresh.Inspection;
        }

        // A null namespace is cached under the empty key.
        var key = @namespace ?? string.Empty;
        if (!inspections.TryGetValue(key, out var inspection))
        {
            inspection = (await recentInspections.InspectAsync(context, @namespace, cancellationToken)).Inspection;
            inspections[key] = inspection;
        }

        return inspection;
    }

    /// <summary>
    /// Kinds treated as workloads for the workload match and the ReplicaSet expansion.
    /// </summary>
    private static bool IsWorkload(string kind) => (kind == "Deployment") || (kind == "StatefulSet") || (kind == "DaemonSet") || (kind == "ReplicaSet") || (kind == "Job") || (kind == "CronJob");

    /// <summary>
    /// Kind and Severity are converted between the domain and contract enums by member name, so
    /// both enums must share names.
    /// </summary>
    private static TimelineEntryView ViewOf(TimelineEntry entry)
    {
        var workload = entry.Workload;
        return new TimelineEntryView
        {
            Key = entry.Key,
            Start = entry.Start,
            End = entry.End,
            IsOpen = entry.IsOpen,
            Resource = new()
            {
                Kind = entry.Resource.Kind,
                Namespace = entry.Resource.Namespace,
                Name = entry.Resource.Name
            },
            Workload = workload == null ? null : new()
            {
                Kind = workload.Kind,
                Namespace = workload.Namespace,
                Name = workload.Name
            },
            Container = entry.Container,
            Kind = Enum.Parse<ZenvoMex.Contracts.Timeline.TimelineEntryKind>(entry.Kind.ToString()),
            Severity = Enum.Parse<ZenvoMex.Contracts.Timeline.TimelineSeverity>(entry.Severity.ToString()),
            Reason = entry.Reason,
            Message = entry.Message,
            Count = entry.Count
        };
    }

    private static ZenvoMex.Domain.Timeline.TimelineEntryKind DomainOf(ZenvoMex.Contracts.Timeline.TimelineEntryKind kind) => Enum.Parse<ZenvoMex.Domain.Timeline.TimelineEntryKind>(kind.ToString());
}
