namespace ZenvoMex.Application.Dashboards;

using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Domain.Dashboards;

/// <summary>
/// Adds a chart to a dashboard. It is refused when the dashboard is missing, or when the chart's
/// title or query is refused. It is also refused when the dashboard holds the most charts there
/// can be.
/// </summary>
public sealed record AddDashboardChart : ICommand<DashboardChangeView>
{
    /// <summary>
    /// The dashboard the chart belongs to.
    /// </summary>
    public required Guid Dashboard { get; init; }

    /// <summary>
    /// The chart to add.
    /// </summary>
    public required DashboardChartDraft Chart { get; init; }
}

/// <summary>
/// Title and query are checked before the size, so a refused draft is reported as such even when
/// the dashboard is full.
/// </summary>
internal sealed class AddDashboardChartHandler : ICommandHandler<AddDashboardChart, DashboardChangeView>
{
    /// <summary>
    /// The shared change runner does the lookup and the store, so a missing dashboard answers as
    /// not found without this handler checking.
    /// </summary>
    private readonly DashboardChanges changes;

    public AddDashboardChartHandler(DashboardChanges changes) => this.changes = changes;

    public Task<DashboardChangeView> HandleAsync(AddDashboardChart command, CancellationToken cancellationToken)
    {
        // The draft is checked here because the change reads its title and query inside the
        // store's update.
        ArgumentNullException.ThrowIfNull(command);
        ArgumentNullException.ThrowIfNull(command.Chart);

        // The other dashboards are ignored; a chart's checks do not depend on them. A fresh id is
        // drawn each time the change runs.
        return changes.ChangeAsync(
            command.Dashboard,
            (dashboard, _) =>
                DashboardViews.RefusalOf(command.Chart) is DashboardRefusal refusal
                    ? (null, refusal)
                    : dashboard.IsFull
                        ? (null, DashboardRefusal.TooManyCharts)
                        : (
                            dashboard.WithChart(DashboardViews.ChartOf(Guid.NewGuid(), command.Chart)),
                            null),
            cancellationToken);
    }
}
