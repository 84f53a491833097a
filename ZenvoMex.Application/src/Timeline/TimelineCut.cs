/*
 * Narrows timeline entries to an optional time window and severity set, adding each lazy filter
 * only when that bound is given.
 */
using ZenvoMex.Contracts.Timeline;
using ZenvoMex.Domain.Timeline;

namespace ZenvoMex.Application.Timeline;

/// <summary>The time and severity window a <see cref="GetTimelineHandler"/> reads the recorded past through.</summary>
internal static class TimelineCut
{
    public static IEnumerable<TimelineEntry> Of(IEnumerable<TimelineEntry> entries, DateTimeOffset? from, DateTimeOffset? to, IReadOnlyList<ZenvoMex.Contracts.Timeline.TimelineSeverity> severities)
    {
        if (from.HasValue)
        {
            var start = from.Value;
            // Open entries always reach past from; closed ones stay when their end, or their start
            // if they have no end, is at or after it. An entry ending at 10:05 survives from
            // 10:00.
            entries = entries.Where((entry) => entry.IsOpen || ((entry.End ?? entry.Start) >= start));
        }

        if (to.HasValue)
        {
            var end = to.Value;
            entries = entries.Where((entry) => entry.Start <= end);
        }

        if (severities.Count > 0)
        {
            // Contract severities are mapped to domain ones by name.
            var kept = severities.Select((severity) => Enum.Parse<ZenvoMex.Domain.Timeline.TimelineSeverity>(severity.ToString())).ToHashSet();
            entries = entries.Where((entry) => kept.Contains(entry.Severity));
        }

        return entries;
    }
}
