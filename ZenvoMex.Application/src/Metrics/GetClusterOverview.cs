/*
 * A query for the cluster overview of a single named context.
 */
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Metrics;

namespace ZenvoMex.Application.Metrics;

public sealed record GetClusterOverview : IQuery<ClusterOverviewView>
{
    public required string Context { get; init; }
}
