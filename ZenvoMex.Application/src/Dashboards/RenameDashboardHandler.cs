/*
 * Renames a dashboard by giving DashboardChanges a transform that checks the new name against the
 * other dashboards. The transform returns either a refusal or a copy of the dashboard with the new
 * name.
 */
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Domain.Dashboards;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace ZenvoMex.Application.Dashboards;

internal sealed class RenameDashboardHandler(DashboardChanges changes) : ICommandHandler<RenameDashboard, DashboardChangeView>
{
    public Task<DashboardChangeView> HandleAsync(RenameDashboard command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // The returned pair holds either the renamed dashboard or a refusal, never both.
        return changes.ChangeAsync(
            command.Dashboard,
            (dashboard, others) => DashboardRules.NameRefusal(command.Name, others) is { } refusal
                ? (null!, refusal)
                : (dashboard with { Name = command.Name }, null),
            cancellationToken);
    }
}
