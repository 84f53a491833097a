namespace ZenvoMex.Domain.Timeline;

/// <summary>
/// What ZenvoMex did, entry by entry, kept for a limited time and up to a limited number of entries.
/// </summary>
public sealed class TimelineLog
{
    /// <summary>The most entries the log keeps. Beyond it the oldest entries leave first.</summary>
    public const int Capacity = 50000;

    /// <summary>How long an entry that has ended is kept.</summary>
    public static readonly TimeSpan Retention = TimeSpan.FromDays(7);

    private readonly Lock _gate = new();
    private readonly Dictionary<string, TimelineEntry> _entries = new(StringComparer.Ordinal);
    private readonly SortedSet<(long Ticks, string Key)> _order = [];
    private readonly Dictionary<string, long> _changedAt = new(StringComparer.Ordinal);
    private readonly SortedSet<(long Revision, string Key)> _changes = [];
    private DateTimeOffset? _since;
    private long _revision;

    public TimelineLog()
    {
    }

    /// <summary>
    /// Recreates a persisted log. Its entries are taken in through <see cref="Add"/>, and its revision starts over.
    /// </summary>
    public TimelineLog(DateTimeOffset? since, IEnumerable<TimelineEntry> entries)
    {
        ArgumentNullException.ThrowIfNull(entries);
        _since = since;
        foreach (var entry in entries)
            Add(entry);
        // Taking entries in through Add bumps the revision per entry; clearing here makes a
        // freshly loaded log report no changes, so revision 0 means "as persisted".
        _changedAt.Clear();
        _changes.Clear();
        _revision = 0;
    }

    /// <summary>When the log begins.</summary>
    public DateTimeOffset? Since { get { using (_gate.EnterScope()) return _since; } }

    public int Count { get { using (_gate.EnterScope()) return _entries.Count; } }

    /// <summary>Every entry the log still keeps, by when it happened.</summary>
    public IReadOnlyList<TimelineEntry> Entries
    {
        get { using (_gate.EnterScope()) return [.. _order.Select(each => _entries[each.Key])]; }
    }

    /// <summary>
    /// How often the log has changed. Callers should retain it with the displayed timeline snapshot and ask
    /// for <see cref="ChangedSince"/> after the log changes again.
    /// </summary>
    public long Revision { get { using (_gate.EnterScope()) return _revision; } }

    /// <summary>
    /// The current entries that changed after <paramref name="revision"/>, in the order they last changed.
    /// </summary>
    public IReadOnlyList<TimelineEntry> ChangedSince(long revision)
    {
        // A revision at or past the current one yields nothing; the lower bound pairs revision + 1
        // with the empty key, which sorts before every key of that revision.
        using (_gate.EnterScope())
            return revision >= _revision
                ? []
                : [.. _changes.GetViewBetween((revision + 1, string.Empty), (long.MaxValue, string.Empty))
                    .Select(each => _entries[each.Key])];
    }

    /// <summary>Moves the start of the log back to <paramref name="at"/>, if that is earlier, and advances the revision.</summary>
    public void Observe(DateTimeOffset at)
    {
        using (_gate.EnterScope())
        {
            if (_since is not null && at >= _since.Value)
                return;
            _since = at;
            _revision++;
        }
    }

    public void Add(TimelineEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        using (_gate.EnterScope())
        {
            if (_entries.TryGetValue(entry.Key, out var existing))
            {
                // Events merge by keeping the higher count, the later end and the message of
                // whichever side happened later. An open entry only takes an end, clamped so it
                // never falls before its start; anything else stays as it was.
                var updated = existing switch
                {
                    { Kind: TimelineEntryKind.Event } => existing with
                    {
                        Count = Math.Max(existing.Count, entry.Count),
                        End = Latest(existing.End, entry.End),
                        Message = (entry.End ?? entry.Start) >= (existing.End ?? existing.Start) ? entry.Message : existing.Message
                    },
                    { IsOpen: true } when entry.End is DateTimeOffset end => existing with { End = end < existing.Start ? existing.Start : end },
                    _ => existing
                };
                // Record equality skips a revision bump when the merge changed nothing, so a
                // repeated identical observation never shows in ChangedSince.
                if (updated != existing)
                {
                    _entries[entry.Key] = updated;
                    Changed(entry.Key);
                }
                return;
            }

            _entries[entry.Key] = entry;
            // Ordered by UTC ticks, then key, so entries starting at the same instant stay
            // distinct; Remove must be given this same pair.
            _order.Add((entry.Start.UtcTicks, entry.Key));
            Changed(entry.Key);
            // The oldest start leaves first, even if still open, so the count never exceeds
            // Capacity.
            while (_entries.Count > Capacity)
                Remove(_order.Min);
        }
    }

    /// <summary>Closes the still-open entry of this kind, resource and reason, if there is one.</summary>
    public void Close(TimelineResource resource, TimelineEntryKind kind, string reason, DateTimeOffset at)
    {
        ArgumentNullException.ThrowIfNull(resource);
        ArgumentNullException.ThrowIfNull(reason);
        using var gate = _gate.EnterScope();
        // Materialised with ToList because the loop writes back into the dictionary it reads from.
        foreach (var entry in _entries.Values.Where(entry => entry.IsOpen && entry.Kind == kind && entry.Resource == resource && entry.Reason == reason).ToList())
        {
            // Clamped like Add: a close time before the start ends the entry at its start, so its
            // span is never negative.
            _entries[entry.Key] = entry with { End = at < entry.Start ? entry.Start : at };
            Changed(entry.Key);
        }
    }

    /// <summary>Whether an entry like this is still open.</summary>
    public bool IsOpen(TimelineResource resource, TimelineEntryKind kind, string reason)
    {
        using var gate = _gate.EnterScope();
        return _entries.Values.Any(entry => entry.IsOpen && entry.Kind == kind && entry.Resource == resource && entry.Reason == reason);
    }

    /// <summary>
    /// Drops what happened too long ago. Only what has already ended is dropped: an open entry keeps its place.
    /// </summary>
    public void Prune(DateTimeOffset now)
    {
        var oldest = now - Retention;
        using var gate = _gate.EnterScope();
        // An ended entry ages from its end, or its start when it has none; for example, with now
        // at day 10, anything that ended before day 3 goes.
        foreach (var entry in _entries.Values.Where(entry => !entry.IsOpen && (entry.End ?? entry.Start) < oldest).ToList())
            Remove((entry.Start.UtcTicks, entry.Key));
    }

    private void Remove((long Ticks, string Key) key)
    {
        _order.Remove(key);
        _entries.Remove(key.Key);
        // A dropped entry also leaves the change index, so ChangedSince never looks up a key no
        // longer held.
        if (_changedAt.Remove(key.Key, out var revision))
            _changes.Remove((revision, key.Key));
    }

    private void Changed(string key)
    {
        // Each key keeps only its latest revision, so ChangedSince lists it once, at the place of
        // its last change.
        if (_changedAt.Remove(key, out var old))
            _changes.Remove((old, key));
        _revision++;
        _changedAt[key] = _revision;
        _changes.Add((_revision, key));
    }

    /// <summary>
    /// Null counts as "no end": the other value wins, and two nulls stay null.
    /// </summary>
    private static DateTimeOffset? Latest(DateTimeOffset? first, DateTimeOffset? second)
        => first is null ? second : second is null || first > second ? first : second;
}
