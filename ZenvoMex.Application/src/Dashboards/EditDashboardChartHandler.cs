/*
 * Edits one chart on a dashboard. The callback passed to DashboardChanges.ChangeAsync returns a
 * pair: either an updated dashboard with no refusal, or no dashboard with a refusal.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Domain.Dashboards;

namespace ZenvoMex.Application.Dashboards;

internal sealed class EditDashboardChartHandler : ICommandHandler<EditDashboardChart, DashboardChangeView>
{
    private readonly DashboardChanges m_changes;

    public EditDashboardChartHandler(DashboardChanges changes)
    {
        m_changes = changes;
    }

    public Task<DashboardChangeView> HandleAsync(EditDashboardChart command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        ArgumentNullException.ThrowIfNull(command.Edited);

        return m_changes.ChangeAsync(command.Dashboard, (dashboard, _) =>
        {
            // The edited form is checked before the chart lookup, so an invalid form is refused
            // even when the chart is also missing.
            if (DashboardViews.RefusalOf(command.Edited) is { } form)
            {
                return (null, form);
            }

            // An unknown chart id yields DashboardRefusal.Missing rather than an exception.
            return dashboard.ChartOf(command.Chart) is not null
                ? (dashboard.WithChartEdited(DashboardViews.ChartOf(command.Chart, command.Edited)), null)
                : (null, DashboardRefusal.Missing);
        }, cancellationToken);
    }
}
