using ZenvoMex.Contracts.Metrics;

namespace ZenvoMex.Contracts.Resources;

/// <summary>
/// The live Node-only telemetry of a resource row. Absent on every non-Node row. The Base* flags
/// let the renderer mark the cells whose declared base is missing.
///
/// Shares are carried BESIDE the used amounts and never derived on the view, so the presenter
/// stays pure. Declared amounts are nullable like the used amounts. <see cref="PodCapacity"/> is
/// the maxPods denominator for <see cref="Pods"/>.
/// </summary>
public sealed record ResourceRowUsageView
{
    /// <summary>
    /// CPU used in millicores, or <c>null</c> when unknown / no Node-metrics sample.
    /// </summary>
    public long? CpuMillicores { get; init; }

    /// <summary>Memory working set in bytes, or <c>null</c> when unknown / no sample.</summary>
    public long? MemoryBytes { get; init; }

    /// <summary>CPU used as a share of its allocation, or <c>null</c> when it has no meaningful denominator.</summary>
    public double? CpuShare { get; init; }

    /// <summary>Memory working set as a share of its allocation, or <c>null</c> when it has no meaningful denominator.</summary>
    public double? MemoryShare { get; init; }

    /// <summary>
    /// Declared CPU in millicores — the base the CPU share divides by, or <c>null</c> when the
    /// base is unknown.
    /// </summary>
    public long? CpuDeclaredMillicores { get; init; }

    /// <summary>Declared memory in bytes — the base the memory share divides by; <c>null</c> when unknown.</summary>
    public long? MemoryDeclaredBytes { get; init; }

    /// <summary>
    /// Which metric the shares denominate (informational), or <c>null</c> when there is no data.
    /// </summary>
    public PodMetricKind? Metric { get; init; }

    /// <summary>True when the declared CPU base of the row is missing.</summary>
    public bool CpuBaseMissing { get; init; }

    /// <summary>True when the declared memory base of the row is missing. See <see cref="CpuBaseMissing"/>.</summary>
    public bool MemoryBaseMissing { get; init; }

    /// <summary>Scheduled pods on the Node, or <c>null</c> when unknown.</summary>
    public int? Pods { get; init; }

    /// <summary>The scheduler maxPods denominator for the pods cell; <c>null</c> when unknown.</summary>
    public int? PodCapacity { get; init; }
}
