namespace ZenvoMex.Contracts.Metrics;

// A container's usage beside its declared requests, which the UI reads these against.
public sealed record ContainerMetricsView
{
    public required string Pod { get; init; }
    public required string Name { get; init; }

    // Millicores. Without a request, report the usage but say nothing about proximity.
    public double RequestsCpuMillicores { get; init; }
    public bool HasCpuRequest { get; init; }
    /// <summary>
    /// Zero is also the default, so consult UsageKnown before treating this as real usage.
    /// </summary>
    public double UsageCpuMillicores { get; init; }
    /// <summary>
    /// Covers CPU usage only; memory has its own flag below.
    /// </summary>
    public bool UsageKnown { get; init; }

    // Bytes.
    public double RequestsMemoryBytes { get; init; }
    public bool HasMemoryRequest { get; init; }
    public double UsageMemoryBytes { get; init; }
    public bool UsageMemoryKnown { get; init; }

    public long Restarts { get; init; }
}
