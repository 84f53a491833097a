/*
 * Converts a cluster's domain timeline log to flat cache rows and back. RecordOf captures the
 * whole log as one row, and ChangeOf captures only the entries changed after a revision. LogOf
 * rebuilds the log by laying those change rows over the whole row. Enum fields are stored as their
 * names, and IsReadable checks every entry so that rows with missing fields or unparsable names
 * can be recognized before LogOf parses them.
 */
namespace ZenvoMex.Infrastructure.Timeline;

using Timeline = ZenvoMex.Domain.Timeline;

/// <summary>One cache row: the whole normalized log of a cluster.</summary>
internal sealed record TimelineRecord
{
    public required string Context { get; init; }

    public string Stamp { get; init; }

    public DateTimeOffset? Since { get; init; }

    public required IReadOnlyList<TimelineEntryRecord> Entries { get; init; }

    /// <summary>
    /// Has an empty context and no entries, and still passes IsReadable because All over no entries
    /// is true.
    /// </summary>
    public static TimelineRecord Empty { get; } = new() { Context = string.Empty, Entries = Array.Empty<TimelineEntryRecord>() };
}

internal static class TimelineRecords
{
    public static TimelineRecord RecordOf(string context, Timeline.TimelineLog log)
    {
        return new()
        {
            Context = context,
            Since = log.Since,
            Entries = [.. log.Entries.Select(RecordOf)]
        };
    }

    /// <summary>
    /// Only entries that ChangedSince reports for the revision are kept, so the row is a delta to
    /// lay over an earlier whole row.
    /// </summary>
    public static TimelineChangeRecord ChangeOf(Timeline.TimelineLog log, long revision)
    {
        return new()
        {
            Since = log.Since,
            Entries = [.. log.ChangedSince(revision).Select(RecordOf)]
        };
    }

    /// <summary>
    /// Whole cached rows and the change rows on top of them, each later entry replacing
    /// the one with its key.
    /// </summary>
    public static Timeline.TimelineLog LogOf(TimelineRecord record, IReadOnlyList<TimelineChangeRecord> changes)
    {
        // With no changes, the row's entries are mapped directly and the dictionary merge is
        // skipped.
        if (changes.Count is 0)
        {
            return new(record.Since, record.Entries.Select(EntryOf));
        }

        Dictionary<string, TimelineEntryRecord> entries = new(record.Entries.Count, StringComparer.Ordinal);
        // Whole entries come first, then each change row's entries in list order, so the last
        // entry for a key wins; for example, keys a and b with one change holding b yield a and
        // the changed b.
        foreach (TimelineEntryRecord entry in record.Entries.Concat(changes.SelectMany(change => change.Entries)))
        {
            entries[entry.Key] = entry;
        }

        // The newest change row's Since wins, and the whole row's Since is kept only when that is
        // null.
        DateTimeOffset? since = changes[^1].Since ?? record.Since;
        return new(since, entries.Values.Select(EntryOf));
    }

    /// <summary>A row is readable only while every entry in it still is.</summary>
    public static bool IsReadable(TimelineRecord record) =>
        record.Context is not null && record.Entries is not null && record.Entries.All(IsWhole);

    /// <summary>A change row is readable only while every entry in it still is.</summary>
    public static bool IsReadable(TimelineChangeRecord change) =>
        change.Entries is not null && change.Entries.All(IsWhole);

    private static TimelineEntryRecord RecordOf(Timeline.TimelineEntry entry) => new()
    {
        Key = entry.Key,
        Start = entry.Start,
        End = entry.End,
        Kind = entry.Kind.ToString(),
        Severity = entry.Severity.ToString(),
        ResourceKind = entry.Resource.Kind,
        Namespace = entry.Resource.Namespace,
        Name = entry.Resource.Name,
        WorkloadKind = entry.Workload?.Kind,
        WorkloadName = entry.Workload?.Name,
        Reason = entry.Reason,
        Message = entry.Message,
        Count = entry.Count
    };

    private static Timeline.TimelineEntry EntryOf(TimelineEntryRecord entry) => new()
    {
        Key = entry.Key,
        Start = entry.Start,
        End = entry.End,
        Kind = Enum.Parse<Timeline.TimelineEntryKind>(entry.Kind),
        Severity = Enum.Parse<Timeline.TimelineSeverity>(entry.Severity),
        Resource = Timeline.TimelineResource.Of(entry.ResourceKind, entry.Namespace, entry.Name),
        Workload = entry.WorkloadKind is not null && entry.WorkloadName is not null && entry.Namespace is not null
            ? new() { Kind = entry.WorkloadKind, Namespace = entry.Namespace, Name = entry.WorkloadName }
            : null,
        Reason = entry.Reason,
        Message = entry.Message,
        Count = entry.Count
    };

    private static bool IsWhole(TimelineEntryRecord entry) =>
        entry is not null
        && !string.IsNullOrEmpty(entry.Key)
        && !string.IsNullOrEmpty(entry.ResourceKind)
        && !string.IsNullOrEmpty(entry.Name)
        && Enum.TryParse<Timeline.TimelineEntryKind>(entry.Kind, out Timeline.TimelineEntryKind kind)
        && Enum.IsDefined(kind)
        && !int.TryParse(entry.Kind, out _)
        && Enum.TryParse<Timeline.TimelineSeverity>(entry.Severity, out Timeline.TimelineSeverity severity)
        && Enum.IsDefined(severity)
        && !int.TryParse(entry.Severity, out _)
        && entry.Count >= 1
        && (entry.End is null || entry.End >= entry.Start);
}
