using ZenvoMex.Contracts.Recommendations;
using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>The open rightsizing proposal: what a set's usage is now and what it could ask for.</summary>
internal sealed record Rightsizing
{
    public required WorkloadReference Workload { get; init; }

    public required IReadOnlyList<RecommendationView> Containers { get; init; }
}
