using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Domain.Recommendations;

/// <summary>
/// One container's usage over a window, as the analysis reads it.
/// </summary>
/// <param name="Container">Within the workload when narrowed to a single container.</param>
/// <param name="Since">The start of the window the points were gathered over.</param>
public sealed record ContainerHistory
{
    public required WorkloadReference Workload { get; init; }
    public required string Container { get; init; }
    public required DateTimeOffset Since { get; init; }
    public required IReadOnlyList<UsagePoint> Points { get; init; }
    /// <summary>
    /// Optional, unlike the other members, so a history can exist without a Prometheus endpoint
    /// attached.
    /// </summary>
    public PrometheusEndpoint? Prometheus { get; init; }
}
