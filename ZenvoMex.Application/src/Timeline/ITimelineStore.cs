using ZenvoMex.Domain.Timeline;

namespace ZenvoMex.Application.Timeline;

/// <summary>
/// Where one cluster's timeline observations are saved (<c>MAIN.md</c> "Timeline").
///
/// One document per context rather than the one per desktop the settings are kept in: what the observer said belongs
/// to the cluster it was said of (<c>MAIN.md</c> "Timeline Storage").
/// </summary>
/// <remarks>
/// One instance is shared through the desktop's composition, so reads, writes and flushes go through one writer and one gate
/// (<c>storage.md</c> "Composition root").
/// </remarks>
public interface ITimelineStore
{
    /// <summary>What is written for the cluster (`MAIN.md` "Timeline Storage")</summary>
    /// <param name="context">The context the observations are filed under</param>
    /// <param name="cancellationToken">Whether to stop reading</param>
    /// <returns>The document's record - empty when nothing was saved</returns>
    Task<TimelineLog> ReadAsync(string context, CancellationToken cancellationToken);

    /// <summary>Writes one cluster's whole record, dropping anything outside it</summary>
    /// <remarks>
    /// One write at a time and one document (`MAIN.md` "Timeline Storage", `storage.md` "Write Discipline").
    /// </remarks>
    /// <param name="context">The context the observations are filed under</param>
    /// <param name="log">The whole result - what is read back is what is kept from now on</param>
    /// <param name="cancellationToken">Whether to stop</param>
    Task WriteAsync(string context, TimelineLog log, CancellationToken cancellationToken);

    /// <summary>Carries out a write that was deferred (`storage.md` "Storage and file service")</summary>
    /// <param name="context">The context the deferred write is filed under</param>
    /// <param name="cancellationToken">Whether to stop waiting for the write to finish</param>
    Task FlushAsync(string context, CancellationToken cancellationToken);

    /// <summary>Lets the context's writes go ahead again</summary>
    /// <param name="context">The context the writes are filed under</param>
    void Resume(string context);

    /// <summary>Removes one cluster's entry (<c>MAIN.md</c> "Timeline")</summary>
    /// <remarks>
    /// Idempotent - the entry may already be gone - and the other clusters' entries are rewritten as they were read.
    /// </remarks>
    /// <param name="context">The context whose entry is removed</param>
    /// <param name="cancellationToken">Whether to stop</param>
    Task DeleteAsync(string context, CancellationToken cancellationToken);
}

/// <summary>
/// Where what an observed cluster said comes from (<c>MAIN.md</c> "Timeline": Events plus node metrics).
/// </summary>
public interface IClusterObservations
{
    /// <summary>Watches the observed cluster's events for as long as it stays described (<c>MAIN.md</c> "Timeline")</summary>
    /// <remarks>
    /// Watching only - no poll (<c>reliability.md</c> "Stream Connections"): a stream that cannot reach the cluster ends the sequence, and the next start asks
    /// again. Ends when the context is not in the file or opening it fails.
    /// </remarks>
    /// <param name="context">The cluster's context - the observation's home is the context named here</param>
    /// <param name="cancellationToken">Cancels the watches</param>
    IAsyncEnumerable<TimelineObservation> ObserveAsync(string context, CancellationToken cancellationToken);
}
