using System.Globalization;

using Jalronor.Sdk.Ui;

using ZenvoMex.Contracts.Logs;

namespace ZenvoMex.Ui.Components.Logs;

/// <summary>
/// The log being viewed, as the view holds it, oldest first.
/// <para>
/// It is a ring of at most <see cref="Capacity" /> lines. Past that, the oldest lines are
/// dropped.
/// </para>
/// </summary>
public sealed class LogLines
{
    /// <summary>How many lines are kept. Past it the oldest are dropped.</summary>
    public const int Capacity = 10_000;

    private readonly Lock _gate = new();
    private readonly LogEntry[] _ring = new LogEntry[Capacity];
    private readonly TimeZoneInfo _zone;
    private readonly CultureInfo _culture;
    /// <summary>
    /// Its value only counts notifications, so observers learn that something changed but not what
    /// changed.
    /// </summary>
    private readonly ObservedState<long> _changed = new(0);
    private int _start;
    private int _count;
    private long _next;
    private long _revision;

    /// <summary>
    /// A log whose instants are written in this machine's zone and current culture.
    /// </summary>
    public LogLines() : this(TimeZoneInfo.Local, CultureInfo.CurrentCulture)
    {
    }

    /// <summary>A log whose instants are written in the given zone and culture.</summary>
    public LogLines(TimeZoneInfo zone, CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(zone);
        ArgumentNullException.ThrowIfNull(culture);
        _zone = zone;
        _culture = culture;
    }

    /// <summary>How many lines there are right now.</summary>
    public int Count
    {
        get
        {
            using var _ = _gate.EnterScope();
            return _count;
        }
    }

    /// <summary>
    /// Bumped by anything that changes which lines there are: lines appended, or the log
    /// cleared.
    /// </summary>
    public long Revision
    {
        get
        {
            using var _ = _gate.EnterScope();
            return _revision;
        }
    }

    /// <summary>A copy of the lines, oldest first.</summary>
    public IReadOnlyList<LogViewLine> Items
        => [.. Snapshot().Entries.Select(e => e.Line)];

    /// <summary>Appends one line per text, taken as they are.</summary>
    /// <param name="texts">The lines, in order.</param>
    public void Append(IEnumerable<string> texts)
    {
        ArgumentNullException.ThrowIfNull(texts);
        Add(texts.Select(text => new LogViewLine { Number = 0, Text = text }));
    }

    /// <summary>Appends one line per log line, with its text and instant.</summary>
    /// <param name="lines">The lines, in order.</param>
    public void Append(IEnumerable<LogLine> lines)
    {
        ArgumentNullException.ThrowIfNull(lines);
        Add(lines.Select(line => new LogViewLine { Number = 0, Text = line.Text, At = line.At }));
    }

    /// <summary>Appends the lines as they are, numbering each.</summary>
    /// <param name="lines">The lines, in order.</param>
    public void Append(IEnumerable<LogViewLine> lines)
    {
        ArgumentNullException.ThrowIfNull(lines);
        Add(lines);
    }

    /// <summary>Appends one line.</summary>
    /// <param name="line">The line.</param>
    public void Append(LogViewLine line)
    {
        ArgumentNullException.ThrowIfNull(line);
        Add([line]);
    }

    /// <summary>Appends the line that marks the end of the log.</summary>
    public void End() => Add([new LogViewLine { Number = 0, Text = string.Empty, IsEnd = true }]);

    /// <summary>Drops every line and reports the change.</summary>
    public void Clear()
    {
        using (_gate.EnterScope())
        {
            // Clearing the slots lets go of the dropped entries rather than keeping them until
            // they are overwritten.
            Array.Clear(_ring);
            _start = 0;
            _count = 0;
            _revision++;
        }

        Told();
    }

    /// <summary>
    /// Registers something to be called after a change to the log, returning a token to
    /// cancel it.
    /// </summary>
    public IDisposable Observe(Action changed) => _changed.Observe(changed);

    /// <summary>
    /// What the log is right now, oldest first, with its revision and the length of the
    /// longest source name among its lines.
    /// </summary>
    internal LogSnapshot Snapshot()
    {
        LogEntry[] entries;
        long revision;
        using (_gate.EnterScope())
        {
            entries = new LogEntry[_count];
            for (var at = 0; at < _count; at++)
                entries[at] = _ring[(_start + at) % Capacity];

            revision = _revision;
        }

        // The longest source name is found over the copy, after the gate is left.
        var sources = 0;
        foreach (var entry in entries)
        {
            sources = Math.Max(entry.Line.Source?.Name.Length ?? 0, sources);
        }

        return new LogSnapshot { Entries = entries, Revision = revision, SourceColumns = sources };
    }

    /// <summary>
    /// Finishes and numbers the lines, appends them, dropping the oldest whenever that puts
    /// it over <see cref="Capacity" />, and reports the change.
    /// <para>The lines are finished before the gate is taken.</para>
    /// </summary>
    private void Add(IEnumerable<LogViewLine> lines)
    {
        // Finishing formats the time and expands the tabs. Doing that outside the gate means
        // readers don't wait on it.
        List<LogEntry> finished = [];
        foreach (var line in lines)
            finished.Add(LogEntry.Of(line, _zone, _culture));

        using (_gate.EnterScope())
        {
            foreach (var entry in finished)
            {
                // Numbers are handed out under the gate, so lines get increasing, unique numbers
                // even when appends race. The 0 that callers put in is always replaced here. Clear
                // does not reset _next, so numbers keep rising after it.
                var numbered = entry with
                {
                    Line = entry.Line with
                    {
                        Number = _next++,
                    },
                };

                if (_count < Capacity)
                    _ring[(_start + _count++) % Capacity] = numbered;
                else
                {
                    // When the ring is full, the slot at _start holds the oldest line, so it is
                    // overwritten and _start moves on. With _start at 3, the new line lands in
                    // slot 3 and the oldest line is now in slot 4.
                    _ring[_start] = numbered;
                    _start = (_start + 1) % Capacity;
                }
            }

            // This is bumped even for an empty batch, and that batch still notifies observers.
            _revision++;
        }

        // Observers are called after the gate is left, so they run without holding it.
        Told();
    }

    private void Told() => _changed.Update(told => told + 1);
}
