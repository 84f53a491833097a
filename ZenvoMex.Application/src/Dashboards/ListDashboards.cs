/*
 * Lists every stored dashboard as a view, sorted by name.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Dashboards;

namespace ZenvoMex.Application.Dashboards;

public sealed record ListDashboards : IQuery<IReadOnlyList<DashboardView>>;

internal sealed class ListDashboardsHandler : IQueryHandler<ListDashboards, IReadOnlyList<DashboardView>>
{
    private readonly IDashboardsStore m_store;

    public ListDashboardsHandler(IDashboardsStore store)
    {
        m_store = store;
    }

    public async Task<IReadOnlyList<DashboardView>> HandleAsync(ListDashboards query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var dashboards = await m_store.ReadAsync(cancellationToken);
        List<DashboardView> views = [];
        // Names compare case-insensitively under the current culture, so "alpha" and "Alpha" count
        // as equal and the order can differ between cultures. OrderBy is stable, so equal names
        // keep store order, and an empty store gives an empty list.
        views.AddRange(dashboards.OrderBy(dashboard => dashboard.Name, StringComparer.Create(System.Globalization.CultureInfo.CurrentCulture, true)).Select(DashboardViews.ViewOf));

        return views;
    }
}
