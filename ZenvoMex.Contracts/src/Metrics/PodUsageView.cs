/*
 * Immutable record describing one pod's usage, naming its namespace, owning workload and metric
 * kind. CPU and memory usage, requests, limits and the ratios against them are all nullable, so
 * any of them can be left unset.
 */
namespace ZenvoMex.Contracts.Metrics;

public sealed record PodUsageView
{
    /// <summary>
    /// Static, so all instances share this single two-minute value, and it takes no part in record
    /// equality or with-copies.
    /// </summary>
    public static TimeSpan MetricsGrace { get; } = TimeSpan.FromMinutes(2);

    public required string Namespace { get; init; }

    public required string Name { get; init; }

    public required string WorkloadKind { get; init; }

    public required string WorkloadName { get; init; }

    public required PodMetricKind Metric { get; init; }

    public long? CpuMillicores { get; init; }

    public long? MemoryBytes { get; init; }

    public long? CpuRequestMillicores { get; init; }

    public long? CpuLimitMillicores { get; init; }

    public long? MemoryRequestBytes { get; init; }

    public long? MemoryLimitBytes { get; init; }

    public double? CpuOfRequest { get; init; }

    public double? CpuOfLimit { get; init; }

    public double? MemoryOfRequest { get; init; }

    public double? MemoryOfLimit { get; init; }
}
