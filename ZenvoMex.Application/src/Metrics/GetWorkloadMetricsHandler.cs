/*
 * Builds a metrics summary for one workload or pod. It lists the workload's kind and the
 * namespace's pods through the cluster gateway, and dispatches a usage read; all three start
 * before any is awaited. Live usage rows for the target are grouped per container and joined with
 * pod container statuses to give averages, maxima, restarts and a termination reason. When no rows
 * match, container names come from series keys in the usage history store instead. The result
 * reports existence, readiness, phase, the running pod count and one termination reason,
 * preferring out-of-memory.
 */
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Metrics;

/// <summary>
/// Summarises one workload or pod from its listing, the pods in its namespace and the
/// current resource usage. When no live usage matches, the containers recorded in the
/// usage history are shown instead.
/// </summary>
internal sealed class GetWorkloadMetricsHandler(
    IClusterGateway gateway, IDispatcher dispatcher, IUsageHistoryStore store)
    : IQueryHandler<GetWorkloadMetrics, WorkloadMetricsView>
{
    // Preferred over any other termination reason when choosing what to report.
    private const string OutOfMemory = "OOMKilled";

    public async Task<WorkloadMetricsView> HandleAsync(
        GetWorkloadMetrics query, CancellationToken cancellationToken)
    {
        // A null query throws before any gateway or dispatcher call is made.
        ArgumentNullException.ThrowIfNull(query);

        var workload = query.Workload;
        var space = workload.Namespace;
        var isPod = workload.Kind == "Pod";

        // A pod has no listing of its own kind; it is looked up among the pods below.
        var kind = isPod ? null : ResourceKinds.All.FirstOrDefault(each => each.ManifestKind == workload.Kind);
        // A kind missing from ResourceKinds.All gets no listing task. Its snapshot is then null,
        // and the exists check below still yields true because the listing outcome is null.
        var listingTask = kind is null ? null
            : gateway.ListAsync(query.Context, kind, space, null, cancellationToken);
        var podsTask = gateway.ListAsync(
            query.Context, ResourceKinds.Pods, space, null, cancellationToken);

        var usageTask = dispatcher.QueryAsync(
            new ReadResourceUsage { Context = query.Context, Namespace = space }, cancellationToken);

        var listing = listingTask is null ? null : await listingTask;
        var pods = await podsTask;
        var usage = await usageTask;

        // Pods from other namespaces are dropped, and duplicate names keep only the first pod.
        var podsByName = pods.Items.OfType<PodSnapshot>()
            .Where(pod => pod.Namespace == space)
            .GroupBy(pod => pod.Name, StringComparer.Ordinal)
            .ToDictionary(pod => pod.Key, pod => pod.First(), StringComparer.Ordinal);
        // For a pod, rows match on the pod name; otherwise they match on the owning workload's
        // kind and name.
        var live = usage.Containers
            .Where(container => container.Namespace == space && (isPod
                ? container.Pod == workload.Name
                : container.WorkloadKind == workload.Kind && container.WorkloadName == workload.Name))
            .ToList();

        // Pods that have already succeeded or failed are not counted as running.
        var running = live.Select(container => container.Pod).Distinct(StringComparer.Ordinal)
            .Where(pod => podsByName.GetValueOrDefault(pod)?.Phase is not ("Succeeded" or "Failed"))
            .ToList();

        // A pod target yields a PodSnapshot, which supplies Phase. A workload target may yield a
        // WorkloadSnapshot, which supplies Ready and Desired.
        var snapshot = isPod
            ? podsByName.GetValueOrDefault(workload.Name)
            : listing?.Items.FirstOrDefault(item =>
                item.Name == workload.Name && item.Namespace == space);

        // A listing that could not be read leaves the workload assumed to exist.
        var exists = isPod
            ? !pods.Outcome.IsSuccess || snapshot is not null
            : listing?.Outcome is not { IsSuccess: true } || snapshot is not null;

        // Live rows win; history is read only when none match, so its containers carry no usage or
        // restarts.
        var containers = live.Count > 0
            ? ViewsOf(live, podsByName)
            : await RememberedAsync(query.Context, workload, cancellationToken);

        // Standing is null when no container has a termination reason; both reported fields are
        // then null.
        var standing = containers.FirstOrDefault(view => view.LastTerminationReason == OutOfMemory)
            ?? containers.FirstOrDefault(view => view.LastTerminationReason is not null);

        // A pod query reports 1 pod when found and 0 otherwise, whatever the live rows say. A
        // workload whose live rows come from pods a, a and b, with b Failed, reports 1.
        return new WorkloadMetricsView
        {
            Kind = workload.Kind,
            Namespace = space,
            Name = workload.Name,
            Exists = exists,
            Ready = (snapshot as WorkloadSnapshot)?.Ready,
            Desired = (snapshot as WorkloadSnapshot)?.Desired,
            Phase = (snapshot as PodSnapshot)?.Phase,
            Pods = isPod ? snapshot is null ? 0 : 1 : running.Count,
            Restarts = containers.Sum(view => view.Restarts),
            LastTerminationReason = standing?.LastTerminationReason,
            LastTerminationContainer = standing?.Name,
            Containers = containers
        };
    }

    /// <summary>
    /// Rows are grouped by container name across every pod of the workload, so one view per name
    /// spans all replicas' samples.
    /// </summary>
    private static List<ContainerMetricsView> ViewsOf(
        IReadOnlyList<ContainerUsageView> containers, IReadOnlyDictionary<string, PodSnapshot> pods)
    {
        return containers.GroupBy(container => container.Container, StringComparer.Ordinal)
            .Select(same =>
            {
                // Requests, limits and workload identity come from the group's first row only.
                var live = same.First();
                // Each row looks up its container's status in its own pod. Rows whose pod or
                // status is unknown add nothing to restarts or termination reason.
                var statuses = same.Select(container => pods.GetValueOrDefault(container.Pod)?.Containers
                        .FirstOrDefault(status => status.Name == container.Container))
                    .OfType<ContainerSnapshot>().ToList();
                // Null samples are skipped, so averages cover only present values, and the max is
                // null when none are present.
                var cpu = same.Select(container => container.CpuMillicores).OfType<long>().ToList();
                var memory = same.Select(container => container.MemoryBytes).OfType<long>().ToList();

                var workload = new WorkloadReference
                {
                    Kind = live.WorkloadKind, Namespace = live.Namespace, Name = live.WorkloadName
                };

                return new ContainerMetricsView
                {
                    Name = live.Container,
                    SeriesKey = UsageSeriesKey.Container(workload, live.Container).Value,
                    Declared = true,
                    CpuRequestMillicores = live.CpuRequestMillicores,
                    CpuLimitMillicores = live.CpuLimitMillicores,
                    MemoryRequestBytes = live.MemoryRequestBytes,
                    MemoryLimitBytes = live.MemoryLimitBytes,
                    AverageCpuMillicores = AverageOf(cpu),
                    MaxCpuMillicores = cpu.Count > 0 ? cpu.Max() : null,
                    AverageMemoryBytes = AverageOf(memory),
                    MaxMemoryBytes = memory.Count > 0 ? memory.Max() : null,
                    Restarts = statuses.Sum(status => status.RestartCount),
                    LastTerminationReason = statuses.Any(status => status.LastTerminationReason == OutOfMemory)
                        ? OutOfMemory
                        : statuses.Select(status => status.LastTerminationReason)
                            .FirstOrDefault(reason => reason is not null)
                };
            })
            .ToList();
    }

    // Containers recorded in the usage history for this workload. Only their names and
    // series keys are known; limits, usage and restarts are not remembered.
    private async Task<List<ContainerMetricsView>> RememberedAsync(
        string context, WorkloadReference workload, CancellationToken cancellationToken)
    {
        var history = await store.ReadAsync(context, cancellationToken);
        // Builds the key for a placeholder container name and keeps it up to and including the
        // last '/'. That prefix is shared by this workload's container series, and the text after
        // it is taken as the container name.
        var prefix = UsageSeriesKey.Container(workload, "container").Value;
        var at = prefix[..(prefix.LastIndexOf('/') + 1)];

        return history.Keys
            .Where(key => key.Kind == UsageSeriesKind.Container && key.Value.StartsWith(at, StringComparison.Ordinal))
            .Select(key => key.Value)
            .Order(StringComparer.Ordinal)
            .Select(key => new ContainerMetricsView { Name = key[at.Length..], SeriesKey = key })
            .ToList();
    }

    private static long? AverageOf(IReadOnlyList<long> amounts)
    {
        // Math.Round rounds halves to even: samples 100 and 101 average 100.5 and give 100. An
        // empty list gives null.
        return amounts.Count > 0 ? (long)Math.Round(amounts.Average()) : null;
    }
}
