/*
 * Answers a resource-usage query by fetching one cluster reading through IClusterMetrics and
 * mapping it onto ResourceUsageView. HandleAsync first translates availability; when the reading
 * carries a snapshot it maps nodes directly and builds container views once, then groups those by
 * namespace and pod. Each pod's metric state and summed amounts come from its grouped container
 * views plus the snapshot's run information. Without a snapshot, only availability is returned.
 */
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Domain.Metrics;
using System.Linq;

namespace ZenvoMex.Application.Metrics;

/// <summary>Serves the resource-monitor poll: one cluster-wide reading mapped to the wire shape.</summary>
internal sealed class ReadResourceUsageHandler : IQueryHandler<ReadResourceUsage, ResourceUsageView>
{
    /// <summary>
    /// Sole dependency, read once per query.
    /// </summary>
    private readonly IClusterMetrics metrics;

    /// <summary>Creates a handler over the cluster-usage seam.</summary>
    /// <param name="metrics">The metrics-pipeline port this query reads through.</param>
    public ReadResourceUsageHandler(IClusterMetrics metrics) => this.metrics = metrics;

    /// <inheritdoc />
    public async Task<ResourceUsageView> HandleAsync(ReadResourceUsage query, CancellationToken cancellationToken)
    {
        // A null query throws before any metrics read happens.
        ArgumentNullException.ThrowIfNull(query);

        var reading = await metrics.ReadAsync(query.Context, query.Namespace, cancellationToken).ConfigureAwait(false);
        var availability = KindOf(reading.Availability);
        var snapshot = reading.Snapshot;
        // With no snapshot, nodes, pods, containers and the timestamp keep the view's defaults.
        if (snapshot is null)
        {
            return new ResourceUsageView { Availability = availability };
        }

        // ToList runs the projection and each ResourcesOf lookup once, so the pod grouping and the
        // Containers list below share the same view objects.
        var containers = snapshot.Containers.Select(container => ViewOf(container, snapshot.ResourcesOf(container))).ToList();
        return new ResourceUsageView
        {
            Availability = availability,
            At = snapshot.At,
            Nodes = [.. snapshot.Nodes.Select(ViewOf)],
            NodesForbidden = snapshot.NodesForbidden,
            Pods = [.. containers.GroupBy(container => (container.Namespace, container.Pod))
                .Select(pod => PodOf(pod, MetricOf(pod, snapshot, reading.Availability)))],
            Containers = containers,
        };
    }

    /// <summary>
    /// Any value other than the three named ones, including members added later, falls through to
    /// Forbidden.
    /// </summary>
    private static UsageAvailabilityKind KindOf(UsageAvailability availability) => availability switch
    {
        UsageAvailability.Available => UsageAvailabilityKind.Available,
        UsageAvailability.MetricsServerMissing => UsageAvailabilityKind.MetricsServerMissing,
        UsageAvailability.Unreachable => UsageAvailabilityKind.Unreachable,
        _ => UsageAvailabilityKind.Forbidden,
    };

    /// <summary>
    /// Current usage may be absent, so CPU and memory stay null, while allocatable and requested
    /// amounts are always copied.
    /// </summary>
    private static NodeUsageView ViewOf(NodeUsage node) => new()
    {
        Name = node.Name,
        CpuMillicores = node.Cpu?.Millicores,
        MemoryBytes = node.Memory?.Bytes,
        AllocatableCpuMillicores = node.AllocatableCpu.Millicores,
        AllocatableMemoryBytes = node.AllocatableMemory.Bytes,
        AllocatablePods = node.AllocatablePods,
        Pods = node.Pods,
        RequestedCpuMillicores = node.RequestedCpu.Millicores,
        RequestedMemoryBytes = node.RequestedMemory.Bytes,
    };

    /// <summary>
    /// Usage comes from the container reading and requests and limits from the snapshot's resources
    /// for that container; each missing amount stays null.
    /// </summary>
    private static ContainerUsageView ViewOf(ContainerUsage container, ContainerResources resources) => new()
    {
        Namespace = container.Namespace,
        Pod = container.Pod,
        Container = container.Container,
        WorkloadKind = container.Workload.Kind,
        WorkloadName = container.Workload.Name,
        CpuMillicores = container.Cpu?.Millicores,
        MemoryBytes = container.Memory?.Bytes,
        CpuRequestMillicores = resources.CpuRequest?.Millicores,
        CpuLimitMillicores = resources.CpuLimit?.Millicores,
        MemoryRequestBytes = resources.MemoryRequest?.Bytes,
        MemoryLimitBytes = resources.MemoryLimit?.Bytes,
    };

    private static PodMetricKind MetricOf(
        IGrouping<(string Namespace, string Pod), ContainerUsageView> containers, UsageSnapshot snapshot, UsageAvailability availability)
    {
        // Availability wins over everything else, so a non-available reading marks every pod
        // Unavailable even if some usage is present.
        if (availability != UsageAvailability.Available)
        {
            return PodMetricKind.Unavailable;
        }

        // One container reporting either CPU or memory is enough for the whole pod to count as
        // Ready.
        if (containers.Any(container => container.CpuMillicores is not null || container.MemoryBytes is not null))
        {
            return PodMetricKind.Ready;
        }

        // Run information is consulted only when no container in the pod reported usage.
        var run = snapshot.RunOf(containers.Key.Namespace, containers.Key.Pod);
        if (run is not null)
        {
            // The Ended check comes before the Pending checks, so an ended pod is never shown as
            // waiting for metrics.
            if (run.Phase == PodRunPhase.Ended)
            {
                return PodMetricKind.Failed;
            }

            if (run.Phase == PodRunPhase.Pending)
            {
                return PodMetricKind.Pending;
            }

            // A running pod that started less than MetricsGrace before the snapshot time is still
            // expected to get metrics; a pod with no StartedAt skips this check and ends as
            // Unknown.
            if (run.StartedAt is { } startedAt && snapshot.At - startedAt < PodUsageView.MetricsGrace)
            {
                return PodMetricKind.Pending;
            }
        }

        // Reached when the pod has no run entry or has run past the grace period without usage.
        return PodMetricKind.Unknown;
    }

    private static PodUsageView PodOf(IGrouping<(string Namespace, string Pod), ContainerUsageView> containers, PodMetricKind metric)
    {
        // GroupBy never yields an empty group, so First always finds a container, and the pod's
        // name and workload come from it.
        var first = containers.First();
        var cpu = SumOfAny(containers.Select(container => container.CpuMillicores));
        var memory = SumOfAny(containers.Select(container => container.MemoryBytes));
        var cpuRequest = SumOfAny(containers.Select(container => container.CpuRequestMillicores));
        var memoryRequest = SumOfAny(containers.Select(container => container.MemoryRequestBytes));
        var cpuLimit = SumOfAll(containers.Select(container => container.CpuLimitMillicores));
        var memoryLimit = SumOfAll(containers.Select(container => container.MemoryLimitBytes));
        // Each ratio is set only when both the usage and the compared total are known. For
        // example, containers with CPU 100 and null and requests 200 and 50 give CPU 100 and
        // request 250. If their limits are 300 and null, the limit is null and CpuOfLimit is null.
        return new PodUsageView
        {
            Namespace = first.Namespace,
            Name = first.Pod,
            WorkloadKind = first.WorkloadKind,
            WorkloadName = first.WorkloadName,
            Metric = metric,
            CpuMillicores = cpu,
            MemoryBytes = memory,
            CpuRequestMillicores = cpuRequest,
            CpuLimitMillicores = cpuLimit,
            MemoryRequestBytes = memoryRequest,
            MemoryLimitBytes = memoryLimit,
            CpuOfRequest = cpu is { } c && cpuRequest is { } cr ? Cpu.FromMillicores(c).RatioOf(Cpu.FromMillicores(cr)) : null,
            CpuOfLimit = cpu is { } c2 && cpuLimit is { } cl ? Cpu.FromMillicores(c2).RatioOf(Cpu.FromMillicores(cl)) : null,
            MemoryOfRequest = memory is { } mem && memoryRequest is { } mr ? Memory.FromBytes(mem).RatioOf(Memory.FromBytes(mr)) : null,
            MemoryOfLimit = memory is { } mem2 && memoryLimit is { } ml ? Memory.FromBytes(mem2).RatioOf(Memory.FromBytes(ml)) : null,
        };
    }

    // `SumOfAny` adds the members that are known and is unknown only when none is known; it serves
    // usage and requests. `SumOfAll` is unknown as soon as any member is unknown; it serves limits,
    // where a missing member would make the total a lie about what the pod can claim.
    private static long? SumOfAny(IEnumerable<long?> amounts)
    {
        // Starting from null keeps an empty or all-null input unknown; for example, null, 5 and 7
        // sum to 12.
        long? sum = null;
        foreach (var amount in amounts)
        {
            if (amount is { } value)
            {
                // The first known value replaces null with zero before adding.
                sum = (sum ?? 0L) + value;
            }
        }

        return sum;
    }

    private static long? SumOfAll(IEnumerable<long?> amounts)
    {
        // Starting from zero makes an empty input sum to 0 rather than null, while 5 and null give
        // null.
        var sum = 0L;
        foreach (var amount in amounts)
        {
            if (amount is not { } value)
            {
                return null;
            }

            sum += value;
        }

        return sum;
    }
}
