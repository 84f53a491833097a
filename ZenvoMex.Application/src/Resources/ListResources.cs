/*
 * Lists the resources of one kind in a cluster context. The kind name is resolved through
 * ClusterKinds. An unresolved name yields a not-served result without a gateway call; otherwise
 * the gateway listing is turned into views using the injected TimeProvider.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

public sealed record ListResources : IQuery<ResourceList>
{
    public required string Context { get; init; }

    public required string Kind { get; init; }

    public string? Namespace { get; init; }
}

internal sealed class ListResourcesHandler : IQueryHandler<ListResources, ResourceList>
{
    private readonly IClusterGateway _gateway;
    private readonly TimeProvider _time;
    private readonly ClusterKinds _kinds;

    public ListResourcesHandler(IClusterGateway gateway, TimeProvider time, ClusterKinds kinds)
    {
        _gateway = gateway;
        _time = time;
        _kinds = kinds;
    }

    public async Task<ResourceList> HandleAsync(ListResources query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query, nameof(query));

        Domain.Resources.ResourceKind? kind = await _kinds.FindAsync(query.Context, query.Kind, cancellationToken);

        if (kind is null)
        {
            return ResourceViews.NotServed(query.Kind);
        }

        // The namespace filter is passed only for namespaced kinds, so other kinds are listed with
        // a null namespace whatever the query holds.
        ResourceListing listing = await _gateway.ListAsync(query.Context, kind, kind.IsNamespaced ? query.Namespace : null, null, cancellationToken);
        return ResourceViews.ListOf(kind, listing, _time);
    }
}
