/*
 * Removes the dashboard with the given id from the stored list in one update. An unknown id leaves
 * the list as it is and raises no error.
 */
namespace ZenvoMex.Application.Dashboards;

using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Domain.Dashboards;

/// <summary>
/// Discards a dashboard and the charts it holds.
/// </summary>
public sealed record DeleteDashboard : ICommand
{
    /// <summary>
    /// The dashboard to discard.
    /// </summary>
    public required Guid Dashboard { get; init; }
}

internal sealed class DeleteDashboardHandler : ICommandHandler<DeleteDashboard>
{
    private readonly IDashboardsStore store;

    public DeleteDashboardHandler(IDashboardsStore store) => this.store = store;

    public Task HandleAsync(DeleteDashboard command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        // The existence check lets an unknown id hand back the same list rather than a filtered
        // copy. A matching id drops every entry bearing it.
        return store.UpdateAsync(
            all => all.Any(each => each.Id == command.Dashboard)
                ? [.. all.Where(each => each.Id != command.Dashboard)]
                : all,
            cancellationToken);
    }
}
