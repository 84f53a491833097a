using ZenvoMex.Application.Dashboards;
using ZenvoMex.Contracts.Dashboards;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// The dashboards: listed in the tree, created, renamed and deleted from its menu, and their charts
/// added, edited, moved and removed on their board.
/// </summary>
public sealed partial class ClusterScreen
{
    /// <summary>The longest name a dashboard takes.</summary>
    private const int LongestDashboardName = DashboardChecks.MaxNameLength;

    /// <summary>Reads the dashboards again, lays the tree out with them and brings the open boards up to date.</summary>
    private async Task KnowTheDashboardsAsync()
    {
        _dashboards = await Dispatcher.QueryAsync(new ListDashboards());
        Know(_known);

        foreach (var tab in Tabs.OfType<DashboardTab>().ToList())
        {
            if (_dashboards.FirstOrDefault(dashboard => dashboard.Id == tab.Dashboard.Id) is { } kept)
            {
                tab.Dashboard = kept;
            }
            else
            {
                await CloseTabNow(tab);
            }
        }
    }

    /// <summary>A name no dashboard has yet: "Dashboard 1", "Dashboard 2", …</summary>
    private string SuggestedName()
    {
        // One of the first count + 1 numbers is always free.
        var taken = _dashboards.Select(dashboard => dashboard.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var number = 1;
        while (number <= _dashboards.Count && taken.Contains(Text["Cluster_DashboardSuggestion", number]))
        {
            number++;
        }

        return Text["Cluster_DashboardSuggestion", number];
    }

    /// <summary>Why a name cannot be given to the dashboard being named; null when it can.</summary>
    private Task<string> NameRefusalOf(string name, CancellationToken cancellationToken)
    {
        var renamed = _naming?.Renamed;
        DashboardRefusalKind? refusal = name.Trim() switch
        {
            { Length: 0 } => DashboardRefusalKind.NameRequired,
            { Length: > LongestDashboardName } => DashboardRefusalKind.NameTooLong,
            var trimmed when _dashboards.Any(dashboard => dashboard.Id != renamed?.Id
                && string.Equals(dashboard.Name, trimmed, StringComparison.OrdinalIgnoreCase)) => DashboardRefusalKind.NameTaken,
            _ => null,
        };

        return Task.FromResult(refusal is { } kind ? RefusalOf(kind) : null!);
    }

    private string RefusalOf(DashboardRefusalKind refusal) => Text["Cluster_Dashboard_" + refusal];

    /// <summary>Creates the dashboard named, or renames the one being renamed, and opens it.</summary>
    private async Task NameTheDashboardAsync(string name)
    {
        if (_naming is not { } naming)
        {
            return;
        }

        naming.Busy = true;
        naming.Refusal = null;
        try
        {
            var changed = naming.Renamed is { } renamed
                ? await Dispatcher.SendAsync(new RenameDashboard { Dashboard = renamed.Id, Name = name.Trim() })
                : await Dispatcher.SendAsync(new CreateDashboard { Name = name.Trim() });

            if (changed.Refusal is { } refusal)
            {
                naming.Refusal = RefusalOf(refusal);
                return;
            }

            _naming = null;
            await KnowTheDashboardsAsync();
            if (changed.Dashboard is { } dashboard && naming.Renamed is null)
            {
                RevealDashboard(OpenDashboard(dashboard));
            }
        }
        finally
        {
            naming.Busy = false;
        }
    }

    private void KeepTheName() => _naming = null;

    /// <summary>Deletes the dashboard the warning asked about, and closes its board.</summary>
    private async Task DeleteTheDashboardAsync()
    {
        if (_deletingDashboard is not { } deleted)
        {
            return;
        }

        _deletingDashboard = null;
        await Dispatcher.SendAsync(new DeleteDashboard { Dashboard = deleted.Id });
        await KnowTheDashboardsAsync();
    }

    private void KeepTheDashboard() => _deletingDashboard = null;

    private void AskForAChart(DashboardTab tab) => _charting = new DashboardCharting { Tab = tab };

    private void AskToEdit(DashboardTab tab, DashboardChartView chart) => _charting = new DashboardCharting { Tab = tab, Chart = chart };

    /// <summary>What a chart being drawn up reads, over its board's window.</summary>
    private Task<DashboardChartReadView> TestTheChartAsync(DashboardTab tab, DashboardChartDraft draft) =>
        Dispatcher.QueryAsync(new QueryDashboardChart
        {
            Context = tab.ReadContext ?? Session.Connection?.Context ?? Context,
            Query = draft.Query,
            Legend = draft.Legend,
            Window = tab.Window,
        });

    /// <summary>Adds the chart drawn up, or saves the one edited.</summary>
    private async Task SaveTheChartAsync(DashboardChartDraft draft)
    {
        if (_charting is not { } charting)
        {
            return;
        }

        charting.Busy = true;
        charting.Refusal = null;
        try
        {
            var dashboard = charting.Tab.Dashboard.Id;
            var changed = charting.Chart is { } chart
                ? await Dispatcher.SendAsync(new EditDashboardChart { Dashboard = dashboard, Chart = chart.Id, Edited = draft })
                : await Dispatcher.SendAsync(new AddDashboardChart { Dashboard = dashboard, Chart = draft });

            if (changed.Refusal is { } refusal)
            {
                charting.Refusal = refusal;
                return;
            }

            _charting = null;
            TakeTheDashboard(charting.Tab, changed);
        }
        finally
        {
            charting.Busy = false;
        }
    }

    private void KeepTheChart() => _charting = null;

    private void AskToRemove(DashboardTab tab, DashboardChartView chart) => _removingChart = (tab, chart);

    /// <summary>Removes the chart the warning asked about from its dashboard.</summary>
    private async Task RemoveTheChartAsync()
    {
        if (_removingChart is not var (tab, chart))
        {
            return;
        }

        _removingChart = null;
        TakeTheDashboard(tab, await Dispatcher.SendAsync(new RemoveDashboardChart { Dashboard = tab.Dashboard.Id, Chart = chart.Id }));
    }

    private void KeepTheChartOnTheDashboard() => _removingChart = null;

    private async Task MoveTheChartAsync(DashboardTab tab, DashboardChartView chart, DashboardChartMove move) =>
        TakeTheDashboard(tab, await Dispatcher.SendAsync(new MoveDashboardChart { Dashboard = tab.Dashboard.Id, Chart = chart.Id, Move = move }));

    /// <summary>Takes a dashboard as the store now holds it: in the tree, and on its board, whose charts are read again.</summary>
    private void TakeTheDashboard(DashboardTab tab, DashboardChangeView changed)
    {
        if (changed.Dashboard is not { } dashboard)
        {
            return;
        }

        tab.Dashboard = dashboard;
        _dashboards = [.. _dashboards.Select(each => each.Id == dashboard.Id ? dashboard : each)];
        Know(_known);
        tab.Follow(Time.GetUtcNow());
        ReadTheChartsNow(tab);
        Draw(tab);
    }
}
