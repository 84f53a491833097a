/*
 * Looks up one dashboard by id. The handler reads every dashboard from the store and turns the
 * first one with a matching Id into a view.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Dashboards;

namespace ZenvoMex.Application.Dashboards;

public sealed record GetDashboard : IQuery<DashboardView>
{
    public required Guid Dashboard { get; init; }
}

internal sealed class GetDashboardHandler : IQueryHandler<GetDashboard, DashboardView>
{
    private readonly IDashboardsStore m_store;

    public GetDashboardHandler(IDashboardsStore store)
    {
        m_store = store;
    }

    public async Task<DashboardView?> HandleAsync(GetDashboard query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var dashboards = await m_store.ReadAsync(cancellationToken);
        // This is a linear scan over the whole list, so with duplicate ids the earliest in store
        // order wins.
        var dashboard  = dashboards.FirstOrDefault(dashboard => dashboard.Id == query.Dashboard);

        // An unknown id returns null instead of throwing.
        return dashboard is null ? null : DashboardViews.ViewOf(dashboard);
    }
}
