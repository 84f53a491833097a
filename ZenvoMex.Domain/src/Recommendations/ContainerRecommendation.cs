using System;
using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Analysis.Rules;
using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Domain.Recommendations;

/// <summary>
/// One container of the inspected cluster, the requests and limit its observed usage
/// suggests for it, and on which evidence that suggestion rests.
/// </summary>
public sealed record ContainerRecommendation
{
    /// <summary>
    /// The workload the container belongs to; a container with no recorded history still gets one,
    /// built from the inspection.
    /// </summary>
    public required WorkloadReference Workload { get; init; }

    public required string Container { get; init; }

    /// <summary>
    /// Starts as InsufficientHistory and becomes Recommended only when the window holds points and
    /// enough coverage.
    /// </summary>
    public required RecommendationOutcome Outcome { get; init; }

    /// <summary>The span of the container's history actually backing the values.</summary>
    public required TimeSpan Coverage { get; init; }

    /// <summary>Replicas the container runs with right now.</summary>
    public required int Replicas { get; init; }

    /// <summary>
    /// Requests and limits as they are set; any may be absent, unset means nothing is
    /// guaranteed.
    /// </summary>
    public required ContainerResources Current { get; init; }

    /// <summary>The suggested request; absent when the history was insufficient.</summary>
    public Cpu? CpuRequest { get; init; }

    /// <summary>
    /// The suggested memory request: the peak plus headroom, rounded up to 16Mi, never under 32Mi.
    /// </summary>
    public Memory? MemoryRequest { get; init; }

    /// <summary>
    /// Never below the suggested memory request, even when the peak times its own margin would be.
    /// </summary>
    public Memory? MemoryLimit { get; init; }

    /// <summary>The largest memory footprint seen, the number the limit rests on.</summary>
    public Memory? PeakMemory { get; init; }

    /// <summary>
    /// Carried over from the history; for a container with no history it is left at its default.
    /// </summary>
    public PrometheusEndpoint Prometheus { get; init; }

    /// <summary>
    /// False whenever either side is unset, so a container with no request set is never flagged
    /// here.
    /// </summary>
    public bool CpuRequestAbove => Current.CpuRequest is { } currentCpu && CpuRequest is { } recommendedCpu
        && currentCpu > recommendedCpu && RightsizingPolicy.IsSignificant(currentCpu, recommendedCpu);

    public bool CpuRequestBelow => Current.CpuRequest is { } currentCpu && CpuRequest is { } recommendedCpu
        && currentCpu < recommendedCpu && RightsizingPolicy.IsSignificant(currentCpu, recommendedCpu);

    public bool MemoryRequestAbove => Current.MemoryRequest is { } currentMemory && MemoryRequest is { } recommendedMemory
        && currentMemory > recommendedMemory && RightsizingPolicy.IsSignificant(currentMemory, recommendedMemory);

    public bool MemoryRequestBelow => Current.MemoryRequest is { } currentMemory && MemoryRequest is { } recommendedMemory
        && currentMemory < recommendedMemory && RightsizingPolicy.IsSignificant(currentMemory, recommendedMemory);

    /// <summary>
    /// A limit below the observed peak counts whatever the size of the gap; otherwise it must also
    /// pass the significance test. A null PeakMemory makes the first comparison false.
    /// </summary>
    public bool MemoryLimitBelow => Current.MemoryLimit is { } currentLimit && MemoryLimit is { } recommendedLimit
        && (currentLimit < PeakMemory || currentLimit < recommendedLimit && RightsizingPolicy.IsSignificant(currentLimit, recommendedLimit));

    /// <summary>More resource is requested than is used, so the surplus goes to waste.</summary>
    public bool RequestsAbove => CpuRequestAbove || MemoryRequestAbove;

    /// <summary>Less resource is requested than is used, so the scheduler packs too tight.</summary>
    public bool RequestsBelow => CpuRequestBelow || MemoryRequestBelow;

    /// <summary>
    /// Running at these requests or this limit risks OOM kills, throttling, or an
    /// overcommitted node.
    /// </summary>
    public bool Risk => RequestsBelow || MemoryLimitBelow;

    /// <summary>
    /// The CPU the requests hold above what is used, across the replicas — the cores
    /// they reserve out of a node's allocatable capacity without being taken for use.
    /// </summary>
    public Cpu CpuSlack => CpuRequestAbove
        ? Cpu.FromMillicores((Current.CpuRequest!.Value.Millicores - CpuRequest!.Value.Millicores) * Replicas)
        : Cpu.Zero;

    /// <summary>
    /// Only counted when the request is significantly above, so small surpluses add nothing. With
    /// 512Mi set, 256Mi suggested and 3 replicas the slack is 768Mi.
    /// </summary>
    public Memory MemorySlack => MemoryRequestAbove
        ? Memory.FromBytes((Current.MemoryRequest!.Value.Bytes - MemoryRequest!.Value.Bytes) * Replicas)
        : Memory.Zero;
}
