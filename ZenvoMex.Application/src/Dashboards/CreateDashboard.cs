/*
 * Creates a dashboard inside one store update. The name is checked against every stored dashboard,
 * and an accepted name gets a new dashboard with a fresh id added to the end of the list. The
 * refusal or new dashboard recorded inside the update is then turned into the answer by
 * DashboardChanges.Answer.
 */
namespace ZenvoMex.Application.Dashboards;

using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Domain.Dashboards;

/// <summary>
/// Creates a dashboard from a name, refused when the name is missing, too long, or taken by another
/// dashboard.
/// </summary>
public sealed record CreateDashboard : ICommand<DashboardChangeView>
{
    /// <summary>
    /// The name the dashboard has.
    /// </summary>
    public required string Name { get; init; }
}

internal sealed class CreateDashboardHandler : ICommandHandler<CreateDashboard, DashboardChangeView>
{
    private readonly IDashboardsStore store;

    public CreateDashboardHandler(IDashboardsStore store) => this.store = store;

    public async Task<DashboardChangeView> HandleAsync(CreateDashboard command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        var refused = default(DashboardRefusal?);
        Dashboard? created = null;
        await store.UpdateAsync(
            all =>
            {
                // The name is checked against the list this update hands in, not against a list
                // read earlier.
                refused = DashboardRules.NameRefusal(command.Name, all);
                if (refused is not null)
                {
                    // Handing back the same list leaves the store as it was, and created stays
                    // null, so Answer reports the refusal.
                    return all;
                }

                created = new()
                {
                    Id = Guid.NewGuid(),
                    Name = command.Name,
                };
                return [.. all, created];
            },
            cancellationToken);

        return DashboardChanges.Answer(created, refused);
    }
}
