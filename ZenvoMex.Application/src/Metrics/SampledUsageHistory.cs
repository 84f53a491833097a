using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Application.Metrics;

/// <summary>The history read where the desktop reads it: out of the ring it has written
/// from the cluster's own numbers.
/// <para>Only series the history holds come back: a series the ask named that the history
/// has no coverage of is left out of the answer.</para></summary>
internal sealed class SampledUsageHistory : IUsageHistorySource
{
    private readonly IUsageHistoryStore store;

    public SampledUsageHistory(IUsageHistoryStore store) => this.store = store;

    public async Task<UsageHistoryRead> ReadAsync(UsageHistoryAsk ask, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(ask);

        var history = await store.ReadAsync(ask.Context, cancellationToken);

        // What is asked for, or - when the renderer named none - everything the history holds.
        var keys = ask.Keys.Count > 0 ? ask.Keys : history.Keys;

        // Distinct keeps a series named twice in the ask from appearing twice in the answer; a key
        // with no coverage in the history is dropped here, so it never reaches the null-forgiving
        // Since below.
        var pairs = keys
            .Distinct()
            .Select(key => (key, coverage: history.CoverageOf(key)))
            .Where(each => each.coverage is not null);

        var series = pairs.Select(each => new UsageSeriesRead
        {
            Key = each.key,
            Since = each.coverage!.Since,
            Points = history.PointsOf(each.key, ask.Window, ask.Now)
        });

        // The query is deferred until this spread, so coverage and points are read exactly once,
        // into a list that is empty rather than null when nothing matched.
        return new UsageHistoryRead { Series = [.. series] };
    }
}
