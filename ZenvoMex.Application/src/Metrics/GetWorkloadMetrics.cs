using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Domain.Metrics;
using Jalronor.Sdk.Application.Queries;

namespace ZenvoMex.Application.Metrics;

/// <summary>The measured usage of one workload, as reported by metrics-server.</summary>
public sealed record GetWorkloadMetrics : IQuery<WorkloadMetricsView>
{
    /// <summary>
    /// The context whose metrics-server reports the usage.
    /// </summary>
    public required string Context { get; init; }

    /// <summary>
    /// The single workload whose usage is asked for.
    /// </summary>
    public required WorkloadReference Workload { get; init; }
}
