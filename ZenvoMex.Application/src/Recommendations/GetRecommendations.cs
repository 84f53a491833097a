using System.Diagnostics.CodeAnalysis;

using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Domain;

using ZenvoMex.Application.Analysis;
using ZenvoMex.Contracts.Recommendations;
using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Domain.Recommendations;

namespace ZenvoMex.Application.Recommendations;

/// <summary>
///     The Resources of the inspected cluster — or, with a <see cref="Workload" />, only that workload's — each carrying
///     what it asked for against what it actually used, and the right-sized recommendation read from the last hour of
///     usage.
/// </summary>
public sealed record GetRecommendations : IQuery<RecommendationsView>
{
    /// <summary>The local context the cluster is reached through.</summary>
    public required string Context { get; init; }

    /// <summary>The Namespace whose Resources are reported; all are reported when it is absent.</summary>
    public string? Namespace { get; init; }

    /// <summary>The one workload wanted; all are reported when it is absent.</summary>
    public WorkloadReference? Workload { get; init; }
}

/// <summary>
/// Recent inspections may be reused between calls, but the usage histories are always read fresh
/// for each query.
/// </summary>
internal sealed class GetRecommendationsHandler(RecentInspections recent, RightsizingHistories histories, TimeProvider time)
    : IQueryHandler<GetRecommendations, RecommendationsView>
{
    /// <inheritdoc />
    public async Task<RecommendationsView> HandleAsync(GetRecommendations query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var workload = query.Workload;

        // A named workload's own Namespace takes precedence over the query's, so the inspection
        // always covers the workload asked for.
        var inspection = (await recent.InspectAsync(query.Context, workload?.Namespace ?? query.Namespace, cancellationToken)).Inspection;

        if (workload is not null)
        {
            // Kind, Namespace and Name must all match; an unmatched reference leaves no workloads
            // and so an empty list of recommendations, not a refusal.
            inspection = inspection with { Workloads = [.. inspection.Workloads.Where(each => each.Kind == workload.Kind && each.Namespace == workload.Namespace && each.Name == workload.Name)] };
        }

        // The usage behind the rows is the usage behind the recommendations — so the reading is taken now, not held
        // from the last time the cluster was seen.
        inspection = inspection with { Histories = await histories.ReadAsync(query.Context, inspection, cancellationToken) };

        // The recommendations are judged against the current time, so the last hour of usage is
        // measured back from the moment of the query.
        return new RecommendationsView
        {
            Context = query.Context,

            Recommendations = [.. RightsizingPolicy.RecommendationsOf(inspection, time.GetUtcNow()).Select(RecommendationViews.ViewOf)]
        };
    }
}
