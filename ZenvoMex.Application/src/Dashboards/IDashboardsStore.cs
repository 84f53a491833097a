using ZenvoMex.Domain.Dashboards;

namespace ZenvoMex.Application.Dashboards;

/// <summary>
/// Where the metrics dashboards are saved (<c>MAIN.md</c> "Metrics Dashboards").
///
/// One document per desktop rather than one per cluster - a board is a way of reading numbers, not about one cluster.
/// </summary>
public interface IDashboardsStore
{
    /// <summary>The dashboards to show - the built-in presets when nothing was saved (<c>MAIN.md</c> "Metrics Dashboards")</summary>
    /// <param name="cancellationToken">Whether to stop reading - the screen reads once when it opens</param>
    Task<IReadOnlyList<Dashboard>> ReadAsync(CancellationToken cancellationToken);

    /// <summary>Reads the dashboards, hands them to <paramref name="change"/>, saves the result and returns it</summary>
    /// <remarks>
    /// Read, change and write is one unit behind the writer's own lock - two changes nearly at once each work on what the other left rather than both starting from what the first one found, which is what writing back a whole list from copies would otherwise lose one of them to.
    /// </remarks>
    /// <param name="change">What the dashboards are to look like afterwards</param>
    /// <param name="cancellationToken">Whether to stop</param>
    Task<IReadOnlyList<Dashboard>> UpdateAsync(Func<IReadOnlyList<Dashboard>, IReadOnlyList<Dashboard>> change, CancellationToken cancellationToken);
}
