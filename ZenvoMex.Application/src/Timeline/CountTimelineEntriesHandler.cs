/*
 * Answers a count query by reading the cluster's whole stored history, then cutting its entries by
 * time bounds and severities and counting what remains.
 */
using Jalronor.Sdk.Application.Handlers;

namespace ZenvoMex.Application.Timeline;

/// <summary>Counts a cut of the stored entries.</summary>
internal sealed class CountTimelineEntriesHandler(ITimelineStore store)
    : IQueryHandler<CountTimelineEntries, int>
{
    public async Task<int> HandleAsync(
        CountTimelineEntries query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var history = await store.ReadAsync(query.Context, cancellationToken);

        // The store returns the full history; the cut and count happen here, after the read.
        return TimelineCut.Of(
            history.Entries, 
            from: query.From, 
            to: query.To, 
            severities: query.Severities).Count();
    }
}
