/*
 * Answers a query for the metrics sources of one context by passing the context straight to the
 * shared UsageHistorySources, which builds the view asynchronously. The handler itself adds only a
 * null check on the query.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Metrics;

namespace ZenvoMex.Application.Metrics;

/// <summary>The prometheus metrics sources (pods) to query, and the ones they were found to be.</summary>
public sealed record GetMetricsSources : IQuery<MetricsSourcesView>
{
    public required string Context { get; init; }
}

internal sealed class GetMetricsSourcesHandler : IQueryHandler<GetMetricsSources, MetricsSourcesView>
{
    private readonly UsageHistorySources _sources;

    public GetMetricsSourcesHandler(UsageHistorySources sources)
    {
        _sources = sources;
    }

    public Task<MetricsSourcesView> HandleAsync(GetMetricsSources query, CancellationToken cancellationToken)
    {
        // A null query throws here, before any source lookup starts.
        ArgumentNullException.ThrowIfNull(query);

        return _sources.ViewAsync(query.Context, cancellationToken);
    }
}
