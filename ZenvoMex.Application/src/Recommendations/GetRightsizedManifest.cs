using System.Diagnostics.CodeAnalysis;

using Jalronor.Sdk.Application.Queries;

using ZenvoMex.Contracts.Recommendations;
using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Application.Recommendations;

/// <summary>
///     The manifest a workload's right-sized Resources are declared in — what its manifest would say once each of the
///     <see cref="Containers" /> it reports a recommendation for is scaled to that recommendation.
/// </summary>
public sealed record GetRightsizedManifest : IQuery<RightsizedManifest>
{
    /// <summary>The local context the cluster is reached through.</summary>
    public required string Context { get; init; }

    /// <summary>The workload whose declaration is read and rescoped.</summary>
    public required WorkloadReference Workload { get; init; }

    /// <summary>The containers to scale, each with the recommendation it is to be scaled to.</summary>
    public required IReadOnlyList<RecommendationView> Containers { get; init; }
}
