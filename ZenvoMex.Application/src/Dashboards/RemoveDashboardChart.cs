using System.Diagnostics.CodeAnalysis;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Domain.Dashboards;

namespace ZenvoMex.Application.Dashboards;

/// <summary>
/// Removes one chart from a dashboard — a chart that isn't there changes nothing.
/// </summary>
public sealed record RemoveDashboardChart : ICommand<DashboardChangeView>
{
    public RemoveDashboardChart() { }

    /// <summary>
    /// Lets the record's `with` copy satisfy the required members; both ids must be copied here.
    /// </summary>
    [SetsRequiredMembers]
    private RemoveDashboardChart(RemoveDashboardChart original)
    {
        Dashboard = original.Dashboard;
        Chart = original.Chart;
    }

    /// <summary>The dashboard the chart is removed from.</summary>
    public required Guid Dashboard { get; init; }

    /// <summary>The chart removed from it.</summary>
    public required Guid Chart { get; init; }
}

/// <summary>
/// Removes a chart from a dashboard's layout and saves the layout.  A chart that
/// isn't there changes nothing.
/// </summary>
internal sealed class RemoveDashboardChartHandler(DashboardChanges changes)
    : ICommandHandler<RemoveDashboardChart, DashboardChangeView>
{
    /// <summary>Removes the chart, or answers that nothing changed when it is not there.</summary>
    public Task<DashboardChangeView> HandleAsync(
        RemoveDashboardChart command,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // When the chart is absent, no new dashboard is returned and the answer is Missing.
        // Otherwise the dashboard without that chart is returned with no refusal.
        return changes.ChangeAsync(
            command.Dashboard,
            (dashboard, _) => dashboard.ChartOf(command.Chart) is null
                ? (null, DashboardRefusal.Missing)
                : (dashboard.WithoutChart(command.Chart), null),
            cancellationToken);
    }
}
