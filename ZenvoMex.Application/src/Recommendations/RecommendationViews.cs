/*
 * Maps a domain container recommendation onto the RecommendationView contract, copying the
 * workload identity and turning quantity value objects into plain millicores and bytes.
 * Recommended sizing is filled only when the outcome is Recommended. Every other domain outcome
 * maps to InsufficientHistory with Recommended left null, and the rightsizing handler then edits
 * nothing for that container.
 */
using System.Linq;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Contracts.Recommendations;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Domain.Recommendations;

namespace ZenvoMex.Application.Recommendations;

/// <summary>
/// The mapping from a domain container recommendation to the view contract
/// (<see cref="RecommendationView"/>).
/// </summary>
internal static class RecommendationViews
{
    /// <summary>
    /// The percentile is read from RightsizingPolicy, not from the recommendation itself, so every
    /// view reports the same value.
    /// </summary>
    public static RecommendationView ViewOf(ContainerRecommendation recommendation)
    {
        // CoveredHours truncates toward zero through the int cast, so 47.9 hours of coverage is
        // reported as 47. Source is Prometheus exactly when Prometheus history is attached,
        // otherwise MetricsServer.
        return new RecommendationView
        {
            Kind = recommendation.Workload.Kind,
            Namespace = recommendation.Workload.Namespace,
            Name = recommendation.Workload.Name,
            Container = recommendation.Container,
            Outcome = recommendation.Outcome is Domain.Recommendations.RecommendationOutcome.Recommended
                ? Contracts.Recommendations.RecommendationOutcome.Recommended
                : Contracts.Recommendations.RecommendationOutcome.InsufficientHistory,
            CoveredHours = (int)recommendation.Coverage.TotalHours,
            Replicas = recommendation.Replicas,
            Current = ViewOf(recommendation.Current),
            Recommended = recommendation.Outcome is Domain.Recommendations.RecommendationOutcome.Recommended
                ? new RightsizingResourcesView
                {
                    CpuRequestMillicores = recommendation.CpuRequest?.Millicores,
                    MemoryRequestBytes = recommendation.MemoryRequest?.Bytes,
                    MemoryLimitBytes = recommendation.MemoryLimit?.Bytes,
                }
                : null,
            PeakMemoryBytes = recommendation.PeakMemory?.Bytes,
            CpuSlackMillicores = recommendation.CpuSlack.Millicores,
            MemorySlackBytes = recommendation.MemorySlack.Bytes,
            Risk = recommendation.Risk,
            Percentile = RightsizingPolicy.Percentile,
            Source = recommendation.Prometheus is null
                ? Contracts.Metrics.UsageSourceKind.MetricsServer
                : Contracts.Metrics.UsageSourceKind.Prometheus,
            Prometheus = recommendation.Prometheus is { } metrics ? UsageHistorySources.ViewOf(metrics) : null,
        };
    }

    /// <summary>
    /// Current resources are mapped whatever the outcome, and a quantity the container does not set
    /// stays null rather than zero.
    /// </summary>
    private static RightsizingResourcesView ViewOf(ContainerResources resources) => new()
    {
        CpuRequestMillicores = resources.CpuRequest?.Millicores,
        MemoryRequestBytes = resources.MemoryRequest?.Bytes,
        MemoryLimitBytes = resources.MemoryLimit?.Bytes,
    };
}
