/*
 * Immutable records that carry metrics-source choices and per-container resource figures; required
 * members must be set in the object initializer, all others are init-only, and one property is
 * derived.
 */
namespace ZenvoMex.Contracts.Metrics;

public sealed record MetricsSourcesView
{
    public required string Context { get; init; }
    public required MetricsSourceView Chosen { get; init; }
    /// <summary>
    /// Defaults to an empty array, so Automatic sees Count 0 rather than null when Found is left
    /// unset.
    /// </summary>
    public IReadOnlyList<PrometheusEndpointView> Found { get; init; } = Array.Empty<PrometheusEndpointView>();
    /// <summary>
    /// Computed on each read: the first entry of Found, or null when Found is empty.
    /// </summary>
    public PrometheusEndpointView? Automatic => Found.Count > 0 ? Found[0] : null;
    /// <summary>
    /// Defaults to true when unset, whereas Forbidden defaults to false.
    /// </summary>
    public bool Searchable { get; init; } = true;
    public bool Forbidden { get; init; }
}

public sealed record MetricsSourceView
{
    public required MetricsSourceKind Kind { get; init; }
    public PrometheusEndpointView? Prometheus { get; init; }
}

public sealed record ContainerMetricsView
{
    public required string Name { get; init; }
    public required string SeriesKey { get; init; }
    public bool Declared { get; init; }
    /// <summary>
    /// Null marks an unset figure, distinct from zero; Restarts is non-nullable and defaults to 0.
    /// </summary>
    public long? CpuRequestMillicores { get; init; }
    public long? CpuLimitMillicores { get; init; }
    public long? MemoryRequestBytes { get; init; }
    public long? MemoryLimitBytes { get; init; }
    public long? AverageCpuMillicores { get; init; }
    public long? MaxCpuMillicores { get; init; }
    public long? AverageMemoryBytes { get; init; }
    public long? MaxMemoryBytes { get; init; }
    public long Restarts { get; init; }
    public string? LastTerminationReason { get; init; }
}

public sealed record ContainerUsageView
{
    public required string Namespace { get; init; }
    public required string Pod { get; init; }
    public required string Container { get; init; }
    public required string WorkloadKind { get; init; }
    public required string WorkloadName { get; init; }
    /// <summary>
    /// Null means no usage figure was given, independent of the request and limit values below.
    /// </summary>
    public long? CpuMillicores { get; init; }
    public long? MemoryBytes { get; init; }
    public long? CpuRequestMillicores { get; init; }
    public long? CpuLimitMillicores { get; init; }
    public long? MemoryRequestBytes { get; init; }
    public long? MemoryLimitBytes { get; init; }
}
