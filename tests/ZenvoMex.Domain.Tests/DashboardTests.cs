/*
 * Checks the dashboard rules in one test. Names are trimmed and checked against other boards, and
 * names and queries have length limits. Chart lists change only through methods that return a
 * board, and a move that changes nothing returns the same instance.
 */
using ZenvoMex.Domain.Dashboards;

namespace ZenvoMex.Domain.Tests;

public sealed class DashboardTests
{
    /// <summary>
    /// The Guid depends only on id, so two calls with one id give charts with equal Ids, which the
    /// move and duplicate checks rely on; the padded title shows that titles are trimmed.
    /// </summary>
    static DashboardChart Chart(int id) => new() { Id = new Guid(id, 0, 0, new byte[8]), Title = $" chart {id} ", Query = "up", Format = DashboardChartFormat.Number };

    [Fact]
    public void Dashboards_enforce_their_limits_and_keep_chart_order()
    {
        var board = new Dashboard { Id = Guid.NewGuid(), Name = "  Nodes  " };
        Assert.Equal("Nodes", board.Name);
        // "nodes " matches the board named "Nodes" once trimmed, despite the case, so the name
        // counts as taken.
        Assert.Equal(DashboardRefusal.NameTaken, DashboardRules.NameRefusal("nodes ", [board]));
        // 81 characters is refused, so names are capped below that.
        Assert.Equal(DashboardRefusal.NameTooLong, DashboardRules.NameRefusal(new string('n', 81)));
        Assert.Null(DashboardRules.QueryRefusal(new string('q', 4000)));
        Assert.Throws<ArgumentException>(() => new Dashboard { Id = Guid.NewGuid(), Name = " " });

        var three = board.WithChart(Chart(1)).WithChart(Chart(2)).WithChart(Chart(3));
        Assert.Equal("chart 1", three.Charts[0].Title);
        // Moving chart 1 down swaps it with chart 2, giving 2, 1, 3.
        Assert.Equal([Chart(2).Id, Chart(1).Id, Chart(3).Id], three.WithChartMoved(Chart(1).Id, down: true).Charts.Select(chart => chart.Id));
        // The last chart cannot move down, so the same board instance comes back.
        Assert.Same(three, three.WithChartMoved(Chart(3).Id, down: true));
        Assert.Equal("up2", three.WithChartEdited(Chart(2) with { Query = "up2" }).Charts[1].Query);
        Assert.Throws<KeyNotFoundException>(() => three.WithoutChart(Chart(4).Id));
        Assert.Throws<ArgumentException>(() => three.WithChart(Chart(1)));

        // Folds WithChart over ids 1 to MaxCharts, each step starting from the board the previous
        // one returned.
        var full = Enumerable.Range(1, DashboardRules.MaxCharts).Aggregate(board, (each, id) => each.WithChart(Chart(id)));
        Assert.True(full.IsFull);
        Assert.Throws<InvalidOperationException>(() => full.WithChart(Chart(99)));
    }
}
