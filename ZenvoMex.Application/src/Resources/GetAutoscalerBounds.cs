/*
 * Answers a query for the replica band one horizontal autoscaler declares. The handler passes the
 * query's context, namespace and name to the cluster gateway, reads the object as the
 * horizontal-pod-autoscaler type, and turns the reading into the view through
 * AutoscalerBoundsViews.Of.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// The replica band a horizontal autoscaler declares, in the shape the
/// Inspector's live panel wants, as typed contract values.
/// </summary>
public sealed record GetAutoscalerBounds : IQuery<AutoscalerBoundsView>
{
    public required string Context { get; init; }

    public required string Namespace { get; init; }

    public required string Name { get; init; }
}

internal sealed class GetAutoscalerBoundsHandler
    : IQueryHandler<GetAutoscalerBounds, AutoscalerBoundsView>
{
    private IClusterGateway gateway;

    public GetAutoscalerBoundsHandler(
        IClusterGateway gateway)
    {
        this.gateway = gateway;
    }

    public async Task<AutoscalerBoundsView> HandleAsync(
        GetAutoscalerBounds query,
        CancellationToken cancellationToken = default)
    {
        // A null query throws before any cluster call is made.
        ArgumentNullException.ThrowIfNull(query);

        // The kind is fixed here, so the query never names one; the gateway's reading goes to
        // AutoscalerBoundsViews.Of with no check in this handler.
        return AutoscalerBoundsViews.Of(
            await this.gateway.ReadAutoscalerBoundsAsync(
                query.Context,
                ResourceKinds.HorizontalPodAutoscalers.Type,
                query.Namespace,
                query.Name,
                cancellationToken));
    }
}
