/*
 * Returns the resource kinds as views for an optional cluster context. When a context is given,
 * the handler first awaits ClusterKinds.KeepAsync for it and then reads ClusterKinds.Of with that
 * context. With no context it reads Of(null) directly.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

public sealed record ListResourceKinds : IQuery<IReadOnlyList<ResourceKindView>>
{
    public string? Context { get; init; }
}

internal sealed class ListResourceKindsHandler : IQueryHandler<ListResourceKinds, IReadOnlyList<ResourceKindView>>
{
    private readonly ClusterKinds _kinds;

    public ListResourceKindsHandler(ClusterKinds kinds) => _kinds = kinds;

    public async Task<IReadOnlyList<ResourceKindView>> HandleAsync(ListResourceKinds query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query, nameof(query));

        if (query.Context is string context)
        {
            await _kinds.KeepAsync(context, cancellationToken);
        }

        return ResourceKindViews.Of(_kinds.Of(query.Context));
    }
}
