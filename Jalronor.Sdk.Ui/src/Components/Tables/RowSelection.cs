namespace Jalronor.Sdk.Ui.Components.Tables;

/// <summary>
/// The rows a user has selected, including the keyboard-navigation state Excel keeps
/// alongside it — the anchor a shift-click extends from and the lead the selection rests on.
/// The state is immutable, so every command returns a new one.
/// </summary>
public sealed partial record RowSelection
{
    /// <summary>Nothing selected, with no navigation state.</summary>
    public static RowSelection None { get; } = new();

    /// <summary>
    /// Defaults to an empty ordinal set, so None and a bare new() never expose a null Keys.
    /// </summary>
    private readonly IReadOnlySet<string> keys = new HashSet<string>(StringComparer.Ordinal);

    /// <summary>The selected row keys.</summary>
    public IReadOnlySet<string> Keys
    {
        get => keys;
        init => keys = value;
    }

    /// <summary>
    /// The key a shift-click or a shift-arrow extends from; the other end of the range.
    /// </summary>
    public string? Anchor { get; init; }

    /// <summary>
    /// The row the selection rests on — what keyboard activation acts on, and the next anchor
    /// once the selection is collapsed.
    /// </summary>
    public string? Lead { get; init; }

    /// <summary>Just <paramref name="key"/>, anchored and leading.</summary>
    public static RowSelection Of(string key)
    {
        ArgumentNullException.ThrowIfNull(key);

        return new()
        {
            Keys = new HashSet<string>([key], StringComparer.Ordinal),
            Anchor = key,
            Lead = key,
        };
    }

    /// <summary>Whether <paramref name="key"/> is selected.</summary>
    public bool Contains(string key) => Keys.Contains(key);

    /// <summary>
    /// A ctrl-click: <paramref name="key"/> toggled in — added, or removed if it was there — and
    /// the anchor and lead moved to it. Toggling off one of an existing selection's only row
    /// leaves it empty, its lead still pointing at that row, so a later shift-click re-anchors
    /// to the same place rather than restarting elsewhere.
    /// </summary>
    public RowSelection Toggled(string key)
    {
        ArgumentNullException.ThrowIfNull(key);

        // Copied so this selection's set is never mutated.
        var selected = new HashSet<string>(Keys, StringComparer.Ordinal);

        // Remove reports whether the key was there, so one lookup decides the toggle.
        if (!selected.Remove(key))
            selected.Add(key);

        return new RowSelection { Keys = selected, Anchor = key, Lead = key };
    }

    /// <summary>
    /// A shift-click (or shift-arrow): every shown row between the anchor and
    /// <paramref name="key"/>, inclusive, with the anchor left where it was. With no
    /// <see cref="Anchor"/>, or one that is no longer shown, there is nothing to extend from,
    /// and this is <see cref="Of"/> one. <paramref name="shown"/> is the sort order, which is
    /// what makes the range contiguous from a person's point of view.
    /// </summary>
    public RowSelection ExtendedTo(string key, IReadOnlyList<string> shown)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(shown);

        var keyAt = IndexOf(shown, key);
        var anchorAt = Anchor is null ? -1 : IndexOf(shown, Anchor);

        // Also taken when the key itself isn't in shown; the result then selects that key alone.
        if (keyAt < 0 || anchorAt < 0)
            return Of(key);

        // Normalises the direction: anchor at index 5 and key at 2 give start 2, end 5, so rows 2
        // to 5 (four rows) are selected.
        var (start, end) = anchorAt <= keyAt ? (anchorAt, keyAt) : (keyAt, anchorAt);

        return new RowSelection
        {
            Keys = new HashSet<string>(shown.Skip(start).Take(end - start + 1), StringComparer.Ordinal),
            Anchor = Anchor,
            Lead = key,
        };
    }

    /// <summary>
    /// ctrl+A: every shown row selected, with an endpoint left where it was. Keeping the
    /// endpoints is what lets a shift-click afterwards extend from the last row the user
    /// touched rather than from wherever the selection happened to start.
    /// </summary>
    public RowSelection All(IReadOnlyList<string> shown)
    {
        ArgumentNullException.ThrowIfNull(shown);

        // An empty table drops both endpoints; without this, shown[0] below would throw.
        if (shown.Count == 0)
            return None;

        var selected = new HashSet<string>(shown, StringComparer.Ordinal);

        return new RowSelection
        {
            Keys = selected,
            Anchor = Anchor is not null && selected.Contains(Anchor) ? Anchor : shown[0],
            Lead = Lead is not null && selected.Contains(Lead) ? Lead : shown[0],
        };
    }

    /// <summary>
    /// Escape: down to the lead alone, so the next shift-click extends from the row the
    /// selection rests on — which is <see cref="All"/>'s or a click's last landing spot, not
    /// necessarily the one it started from.
    /// </summary>
    public RowSelection Collapsed() => Lead is { } lead ? Of(lead) : None;

    /// <summary>
    /// <paramref name="existing"/> is the rows still shown, and this is what survives of the
    /// selection once the data has changed under it: the rows that went missing are gone from
    /// <see cref="Keys"/>, and an endpoint that went missing with them is forgotten, so the
    /// next shift-click starts a fresh range rather than dragging out one towards nothing.
    /// </summary>
    public RowSelection Keeping(IReadOnlySet<string> existing)
    {
        ArgumentNullException.ThrowIfNull(existing);

        // An empty selection passes this check, so with both endpoints null it is returned
        // unchanged.
        if (Keys.All(existing.Contains)
            && (Anchor is null || existing.Contains(Anchor))
            && (Lead is null || existing.Contains(Lead)))
        {
            // The same instance comes back when nothing went missing, so a caller can spot "no
            // change" by reference without comparing sets.
            return this;
        }

        return new RowSelection
        {
            Keys = new HashSet<string>(Keys.Where(existing.Contains), StringComparer.Ordinal),
            Anchor = Anchor is not null && existing.Contains(Anchor) ? Anchor : null,
            Lead = Lead is not null && existing.Contains(Lead) ? Lead : null,
        };
    }

    /// <summary>
    /// Ordinal, matching the sets' comparer; with duplicates in the list, the first match wins.
    /// </summary>
    private static int IndexOf(IReadOnlyList<string> list, string key)
    {
        for (var at = 0; at < list.Count; at++)
        {
            if (string.Equals(list[at], key, StringComparison.Ordinal))
                return at;
        }

        return -1;
    }
}
