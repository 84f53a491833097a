/*
 * Drives dashboard commands and queries through the dispatcher: create a dashboard, add two
 * charts, move one, and read back the stored order and format. It checks each refusal the commands
 * return, and also calls the DashboardChecks helpers directly.
 */
using ZenvoMex.Application.Dashboards;
using ZenvoMex.Contracts.Dashboards;

namespace ZenvoMex.Application.Tests;

public sealed class DashboardTests
{
    [Fact]
    public async Task Dashboards_are_created_filled_and_rearranged_and_refuse_what_the_rules_refuse()
    {
        await using var app = new TheApplication();
        var dispatcher = app.Dispatcher;
        var id = (await dispatcher.SendAsync(new CreateDashboard { Name = "Ops" })).Dashboard!.Id;
        var cpu = new DashboardChartDraft { Title = "CPU", Query = "sum(rate(cpu[5m]))", Format = DashboardChartFormatKind.Cores };

        await dispatcher.SendAsync(new AddDashboardChart { Dashboard = id, Chart = cpu });
        // The second chart added is Charts[1]; its id is needed for the move.
        var memory = (await dispatcher.SendAsync(new AddDashboardChart { Dashboard = id, Chart = cpu with { Title = "Memory" } })).Dashboard!.Charts[1].Id;
        // Moving the second chart up swaps it with the first.
        await dispatcher.SendAsync(new MoveDashboardChart { Dashboard = id, Chart = memory, Move = DashboardChartMove.Up });

        var stored = Assert.Single(await dispatcher.QueryAsync(new ListDashboards()));
        Assert.Equal(["Memory", "CPU"], stored.Charts.Select(chart => chart.Title));
        // The format given in the draft is kept on the stored chart.
        Assert.Equal(DashboardChartFormatKind.Cores, stored.Charts[1].Format);

        // A name that differs from Ops only by a leading space and case counts as taken.
        Assert.Equal(DashboardRefusalKind.NameTaken, (await dispatcher.SendAsync(new CreateDashboard { Name = " ops" })).Refusal);
        // A title of whitespace counts as empty.
        Assert.Equal(DashboardRefusalKind.TitleRequired, (await dispatcher.SendAsync(new AddDashboardChart { Dashboard = id, Chart = cpu with { Title = " " } })).Refusal);
        // An unknown chart id and an unknown dashboard id both give Missing.
        Assert.Equal(DashboardRefusalKind.Missing, (await dispatcher.SendAsync(new RemoveDashboardChart { Dashboard = id, Chart = Guid.NewGuid() })).Refusal);
        Assert.Equal(DashboardRefusalKind.Missing, (await dispatcher.SendAsync(new AddDashboardChart { Dashboard = Guid.NewGuid(), Chart = cpu })).Refusal);
        // The helper shows the same rule: case and surrounding spaces are ignored when comparing
        // names.
        Assert.Equal(DashboardRefusalKind.NameTaken, DashboardChecks.NameRefusal("OPS", ["ops "]));
        Assert.Equal(DashboardRefusalKind.QueryRequired, DashboardChecks.QueryRefusal(""));
    }
}
