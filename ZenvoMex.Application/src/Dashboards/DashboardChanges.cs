namespace ZenvoMex.Application.Dashboards;

using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Domain.Dashboards;

/// <summary>
/// Applies a command's change to one stored dashboard.
/// </summary>
internal sealed class DashboardChanges
{
    private readonly IDashboardsStore store;

    public DashboardChanges(IDashboardsStore store) => this.store = store;

    /// <summary>
    /// Hands the change the dashboard with the given id, together with the other dashboards, and
    /// stores the dashboard it makes in its place. A missing dashboard is refused as not found.
    /// </summary>
    public async Task<DashboardChangeView> ChangeAsync(
        Guid id,
        Func<Dashboard, IReadOnlyList<Dashboard>, (Dashboard? Changed, DashboardRefusal? Refused)> change,
        CancellationToken cancellationToken)
    {
        // Starts as not found so that an update that never runs the callback answers as a refusal
        // rather than a view of no dashboard.
        var refused = (DashboardRefusal?)DashboardRefusal.Missing;
        Dashboard? changed = null;
        await store.UpdateAsync(
            all =>
            {
                // Reset on each run, so a callback that runs more than once never carries a result
                // from an earlier run.
                refused = DashboardRefusal.Missing;
                changed = null;

                var index = IndexOf(all, id);
                if (index < 0)
                {
                    return all;
                }

                // The change sees the dashboard apart from the rest, so a rule such as a taken
                // name does not clash with the dashboard's own name.
                var result = change(all[index], all.Where(each => each.Id != id).ToArray());
                // A change that neither refuses nor makes a dashboard is answered as not found, so
                // Answer never gets a null dashboard without a refusal.
                if (result.Refused is not null || result.Changed is not { } dashboard)
                {
                    refused = result.Refused ?? DashboardRefusal.Missing;
                    // Handing back the same list stores nothing, leaving every dashboard as it
                    // was.
                    return all;
                }

                refused = null;
                changed = dashboard;
                // The changed dashboard keeps its place; with three dashboards and index 1, the
                // result is the first, the changed one, then the third.
                return [.. all.Take(index), dashboard, .. all.Skip(index + 1)];
            },
            cancellationToken);

        return Answer(changed, refused);
    }

    /// <summary>
    /// Answers with the view of the dashboard a change made, or the refusal a change drew.
    /// </summary>
    public static DashboardChangeView Answer(Dashboard? changed, DashboardRefusal? refused) =>
        refused is DashboardRefusal why
            ? new() { Refusal = DashboardViews.KindOf(why) }
            : new() { Dashboard = DashboardViews.ViewOf(changed!) };

    /// <summary>
    /// Returns the first match, or -1 when no dashboard bears the id.
    /// </summary>
    private static int IndexOf(IReadOnlyList<Dashboard> all, Guid id)
    {
        for (var index = 0; index < all.Count; index++)
        {
            if (all[index].Id == id)
            {
                return index;
            }
        }

        return -1;
    }
}
