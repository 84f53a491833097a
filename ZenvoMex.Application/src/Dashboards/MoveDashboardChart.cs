using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Domain.Dashboards;

namespace ZenvoMex.Application.Dashboards;

public sealed record MoveDashboardChart : ICommand<DashboardChangeView>
{
    public required Guid Dashboard { get; init; }

    public required Guid Chart { get; init; }

    public required DashboardChartMove Move { get; init; }
}

/// <summary>
/// Moves one chart a single step within its dashboard, refusing when the chart is absent.
/// </summary>
internal sealed class MoveDashboardChartHandler : ICommandHandler<MoveDashboardChart, DashboardChangeView>
{
    private readonly DashboardChanges m_changes;

    public MoveDashboardChartHandler(DashboardChanges changes)
    {
        m_changes = changes;
    }

    public Task<DashboardChangeView> HandleAsync(MoveDashboardChart command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // The lookup comes first so an unknown chart id becomes a Missing refusal instead of
        // reaching WithChartMoved.
        return m_changes.ChangeAsync(command.Dashboard, (dashboard, _) =>
            dashboard.ChartOf(command.Chart) is not null
                ? (dashboard.WithChartMoved(command.Chart, command.Move == DashboardChartMove.Down), null)
                : (null, DashboardRefusal.Missing), cancellationToken);
    }
}
