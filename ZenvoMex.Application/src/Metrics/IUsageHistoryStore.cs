using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Application.Metrics;

/// <summary>
/// Reads usage history from the live Prometheus (<c>MAIN.md</c> "Historic Usage Data"), the same query path as any other namespace screen lookup -
/// reached only for the part of a window the store does not already hold (`prometheus.md` "Metrics Data Access").
/// </summary>
public interface IUsageHistorySource
{
    /// <summary>Reads the window the ask names</summary>
    /// <remarks>
    /// Never throws: a cluster that does not answer 2xx is the outcome, the same shape as every other read.
    /// </remarks>
    /// <param name="ask">The reader's summary and its window</param>
    /// <param name="cancellationToken">Whether the check still wants the answer - cancelling ends the query and the
    /// check leaves the store as it was (`prometheus.md` "Visualization")</param>
    Task<UsageHistoryRead> ReadAsync(UsageHistoryAsk ask, CancellationToken cancellationToken);
}

/// <summary>
/// Where one cluster's usage history is saved (<c>MAIN.md</c> "Historic Usage Data").
///
/// One document per context rather than the one per desktop the settings are kept in: what a point is read against is
/// about the namespace it was logged for (<c>prometheus.md</c> "The Metrics Store").
/// </summary>
/// <remarks>
/// One instance is shared through the desktop's composition, so reads, writes and flushes go through one writer and one gate
/// (<c>storage.md</c> "Composition root").
/// </remarks>
public interface IUsageHistoryStore
{
    /// <summary>What is written for the cluster (`prometheus.md` "The Metrics Store")</summary>
    /// <param name="context">The context the history is filed under</param>
    /// <param name="cancellationToken">Whether to stop reading</param>
    /// <returns>The document's record - empty when nothing was saved (`MAIN.md` "Historic Usage Data")</returns>
    Task<UsageHistory> ReadAsync(string context, CancellationToken cancellationToken);

    /// <summary>Writes one cluster's whole record, dropping anything outside it</summary>
    /// <remarks>
    /// One write at a time and one document (`prometheus.md` "The Metrics Store", `storage.md` "Write Discipline").
    /// </remarks>
    /// <param name="context">The context the history is filed under</param>
    /// <param name="history">The whole result - what is read back is what is kept from now on</param>
    /// <param name="cancellationToken">Whether to stop</param>
    Task WriteAsync(string context, UsageHistory history, CancellationToken cancellationToken);

    /// <summary>Carries out a write that was deferred (`storage.md` "Storage and file service")</summary>
    /// <param name="context">The context the deferred write is filed under</param>
    /// <param name="cancellationToken">Whether to stop waiting for the write to finish</param>
    Task FlushAsync(string context, CancellationToken cancellationToken);

    /// <summary>Lets the context's writes go ahead again</summary>
    /// <param name="context">The context the writes are filed under</param>
    void Resume(string context);

    /// <summary>Removes one cluster's entry (<c>errors.md</c> "Prometheus")</summary>
    /// <remarks>
    /// Idempotent - the entry may already be gone - and the other clusters' entries are rewritten as they were read.
    /// </remarks>
    /// <param name="context">The context whose entry is removed</param>
    /// <param name="cancellationToken">Whether to stop</param>
    Task DeleteAsync(string context, CancellationToken cancellationToken);
}
