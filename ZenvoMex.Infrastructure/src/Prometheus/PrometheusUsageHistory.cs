using ZenvoMex.Application.Metrics;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Infrastructure.Kubernetes;

namespace ZenvoMex.Infrastructure.Prometheus;

/// <summary>
/// Answers past-usage questions from the cluster's Prometheus, with range
/// queries over the container metrics for the whole cluster, its nodes and
/// the containers of its workloads.
/// </summary>
internal sealed class PrometheusUsageHistory(
    ClusterGateway gateway, ClusterMetrics metrics, string context, PrometheusEndpoint endpoint, TimeProvider time)
    : IUsageHistorySource
{
    /// <summary>CPU by container, averaged over five minutes at each range point.</summary>
    public const string ContainerCpu =
        "sum by (namespace, pod, container) (rate(container_cpu_usage_seconds_total" + Containers + "[5m]))";

    /// <summary>
    /// Working-set bytes per container, the memory counterpart of ContainerCpu.
    /// </summary>
    public const string ContainerMemory =
        "sum by (namespace, pod, container) (container_memory_working_set_bytes" + Containers + ")";

    /// <summary>
    /// Node and cluster queries use the same container filter, so their totals agree with the
    /// container rows.
    /// </summary>
    public const string NodeCpu =
        "sum by (node) (rate(container_cpu_usage_seconds_total" + Containers + "[5m]))";

    public const string NodeMemory =
        "sum by (node) (container_memory_working_set_bytes" + Containers + ")";

    public const string ClusterCpu =
        "sum(rate(container_cpu_usage_seconds_total" + Containers + "[5m]))";

    public const string ClusterMemory =
        "sum(container_memory_working_set_bytes" + Containers + ")";

    /// <summary>
    /// Real containers only: leaves out the pod-level series without a container
    /// name and the runtime's pause sandbox, which would count a pod twice.
    /// </summary>
    private const string Containers = """{container!="",container!="POD"}""";

    public async Task<UsageHistoryRead> ReadAsync(
        UsageHistoryAsk ask, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(ask);
        // Without a client for this context nothing can be asked, which is reported as Unanswered
        // rather than as empty history.
        if (gateway.ClientOf(context) is not { } client)
        {
            return UsageHistoryRead.Unanswered;
        }

        var api = new PrometheusApi(client, endpoint, time);
        var step = UsageWindows.ResolutionOf(ask.Window);
        // End is Now aligned by StartOf to the step, so repeated reads within one step ask for the
        // same ticks.
        var end = UsageHistory.StartOf(ask.Now, step);

        var span = UsageWindows.SpanOf(ask.Window);
        // The first point sits one step after end minus span, so the window holds span divided by
        // step ticks, with end as the last; a one-hour span at five-minute steps gives twelve
        // ticks, not thirteen.
        var range = new Range
        {
            Start = end - span + step,
            End = end,
            Step = step
        };

        var series = new List<UsageSeriesRead>();
        try
        {
            var cluster = ask.Asks(UsageSeriesKind.Cluster)
                ? (Cpu: api.RangeAsync(ClusterCpu, range.Start, range.End, range.Step, cancellationToken),
                    Memory: api.RangeAsync(ClusterMemory, range.Start, range.End, range.Step, cancellationToken))
                : default;

            var nodes = ask.Asks(UsageSeriesKind.Node)
                ? (Cpu: api.RangeAsync(NodeCpu, range.Start, range.End, range.Step, cancellationToken),
                    Memory: api.RangeAsync(NodeMemory, range.Start, range.End, range.Step, cancellationToken))
                : default;

            var containers = ask.Asks(UsageSeriesKind.Container)
                ? (Cpu: api.RangeAsync(ContainerCpu, range.Start, range.End, range.Step, cancellationToken),
                    Memory: api.RangeAsync(ContainerMemory, range.Start, range.End, range.Step, cancellationToken))
                : default;

            // The workloads a pod belongs to come from the API, where the
            // cadvisor label only names the pod itself: a deployment's or
            // statefulset's container history belongs under that workload's row.
            var workloads = containers.Cpu is null
                ? null : metrics.WorkloadsAsync(context, client, cancellationToken);
            // Task.WhenAll rejects null entries, so OfType drops the tasks of kinds not asked for;
            // the later awaits then only read finished tasks, and a failure in any query surfaces
            // here for the filter below.
            await Task.WhenAll([.. new Task[]
            {
                cluster.Cpu!, cluster.Memory!, nodes.Cpu!, nodes.Memory!,
                containers.Cpu!, containers.Memory!, workloads!
            }.OfType<Task>()]);

            if (cluster.Cpu is not null)
            {
                series.AddRange(Joined(
                    await cluster.Cpu, await cluster.Memory!, _ => UsageSeriesKey.Cluster));
            }

            if (nodes.Cpu is not null)
            {
                series.AddRange(Joined(
                    await nodes.Cpu, await nodes.Memory!,
                    result => result.Label("node") is { } node
                        ? UsageSeriesKey.Node(node) : null));
            }

            if (containers.Cpu is not null)
            {
                series.AddRange(OfContainers(
                    await containers.Cpu, await containers.Memory!, await workloads!));
            }
        }
        catch (Exception exception) when (
            PrometheusDiscovery.Unanswered(exception, cancellationToken))
        {
            return UsageHistoryRead.Unanswered;
        }

        // An empty Keys list means every series read is returned; otherwise only the series whose
        // key was asked for.
        return new UsageHistoryRead
        {
            Series = ask.Keys.Count == 0
                ? series : series.Where(each => ask.Keys.Contains(each.Key)).ToList()
        };
    }

    /// <summary>
    /// Pairs one query's series with the other's by their key, one point per
    /// tick both report; a key or a tick only one query reports is left out.
    /// </summary>
    private static IEnumerable<UsageSeriesRead> Joined(
        IReadOnlyList<PrometheusResult> cpu,
        IReadOnlyList<PrometheusResult> memory,
        Func<PrometheusResult, UsageSeriesKey?> keyOf)
    {
        var cpuByKey = ByKey(cpu, keyOf);
        var memoryByKey = ByKey(memory, keyOf);

        foreach (var (key, cores) in cpuByKey)
        {
            // A key CPU reports but memory does not yields no series.
            if (!memoryByKey.TryGetValue(key, out var bytes))
            {
                continue;
            }

            // Ticks are ordered by time so that the first point gives Since.
            var points = cores
                .Where(each => bytes.ContainsKey(each.Key))
                .OrderBy(each => each.Key)
                .Select(each => Point(each.Key, [(each.Value, bytes[each.Key])]))
                .ToList();
            // A key whose CPU and memory share no tick yields no series rather than an empty one.
            if (points.Count > 0)
            {
                yield return new UsageSeriesRead { Key = key, Since = points[0].At, Points = points };
            }
        }
    }

    /// <summary>
    /// Groups the container series by the workload their pod belongs to, one
    /// point per tick with the CPU and memory of every pod that reports both.
    /// </summary>
    private static IEnumerable<UsageSeriesRead> OfContainers(
        IReadOnlyList<PrometheusResult> cpu,
        IReadOnlyList<PrometheusResult> memory,
        PodWorkloads workloads)
    {
        var memoryByContainer = ByKey(memory, PodContainerOf);

        // Only pod containers with memory as well are kept, so the memoryByContainer lookups below always find
        // their key.
        var cpuByContainer = ByKey(cpu, PodContainerOf)
            .Where(each => memoryByContainer.ContainsKey(each.Key));

        // Containers of several pods of one workload fall into one group when they share a
        // container name, so a tick's average and peak run across those pods.
        foreach (var workload in cpuByContainer.GroupBy(each => UsageSeriesKey.Container(
            workloads.Of(each.Key.Namespace, each.Key.Pod), each.Key.Container)))
        {
            // A pod contributes to a tick only where it reports both CPU and memory, so the number
            // of entries behind a point can differ from tick to tick.
            var points = workload
                .SelectMany(pod => pod.Value
                    .Where(each => memoryByContainer[pod.Key].ContainsKey(each.Key))
                    .Select(each => (each.Key, Cpu: each.Value, Memory: memoryByContainer[pod.Key][each.Key])))
                .GroupBy(each => each.Key)
                .OrderBy(each => each.Key)
                .Select(each =>
                {
                    var at = each.Key;
                    var pods = new List<(double Cpu, double Memory)>();
                    pods.AddRange(each.Select(pod => (pod.Cpu, pod.Memory)));
                    return Point(at, pods);
                })
                .ToList();

            if (points.Count > 0)
            {
                yield return new UsageSeriesRead
                {
                    Key = workload.Key, Since = points[0].At, Points = points
                };
            }
        }
    }

    private static PodContainer? PodContainerOf(PrometheusResult result) =>
        result.Label("namespace") is { } ns && result.Label("pod") is { } pod
            && result.Label("container") is { } container
            && !$"{ns}{pod}{container}".Contains('/')
                ? new PodContainer { Namespace = ns, Pod = pod, Container = container }
                : null;

    /// <summary>
    /// Indexes each result's samples by its key and tick, leaving out results
    /// without a key; where two series share a key and a tick, the larger value
    /// is kept.
    /// </summary>
    private static Dictionary<TKey, Dictionary<DateTimeOffset, double>> ByKey<TKey>(
        IReadOnlyList<PrometheusResult> results, Func<PrometheusResult, TKey?> keyOf)
        where TKey : notnull
    {
        var byKey = new Dictionary<TKey, Dictionary<DateTimeOffset, double>>();
        foreach (var result in results)
        {
            if (keyOf(result) is not { } key)
            {
                continue;
            }

            if (!byKey.TryGetValue(key, out var points))
            {
                points = [];
                byKey[key] = points;
            }

            foreach (var (at, value) in result.Samples())
            {
                // Two series reduced to the same key, such as a container restarted under a new
                // series, keep the larger sample rather than summing, so a tick is never counted
                // twice.
                points[at] = points.TryGetValue(at, out var seen) ? Math.Max(seen, value) : value;
            }
        }

        return byKey;
    }

    /// <summary>
    /// One tick's point: the average and the peak over its entries of CPU, given
    /// in cores and kept as millicores, and of memory in bytes.
    /// </summary>
    private static UsagePoint Point(
        DateTimeOffset at, IReadOnlyList<(double Cpu, double Memory)> pods) => new()
        {
            At = at,
            AverageCpu = Cpu.FromMillicores((long)Math.Round(pods.Average(pod => pod.Cpu) * 1000, MidpointRounding.AwayFromZero)),
            MaxCpu = Cpu.FromMillicores((long)Math.Round(pods.Max(pod => pod.Cpu) * 1000, MidpointRounding.AwayFromZero)),
            AverageMemory = Memory.FromBytes((long)Math.Round(pods.Average(pod => pod.Memory), MidpointRounding.AwayFromZero)),
            MaxMemory = Memory.FromBytes((long)Math.Round(pods.Max(pod => pod.Memory), MidpointRounding.AwayFromZero))
        };

    private sealed record PodContainer
    {
        public required string Namespace { get; init; }

        public required string Pod { get; init; }

        public required string Container { get; init; }
    }
    private sealed record Range
    {
        public required DateTimeOffset Start { get; init; }

        public required DateTimeOffset End { get; init; }

        public required TimeSpan Step { get; init; }
    }
}
