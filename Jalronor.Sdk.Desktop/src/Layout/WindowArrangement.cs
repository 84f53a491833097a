namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>
/// The whole layout of a main window: where each tool window is, which one fills the window, and
/// the widths and hidden columns of each kind of table. Every change gives a new arrangement.
/// </summary>
public sealed record WindowArrangement
{
    public static WindowArrangement Empty { get; } = new();

    public IReadOnlyDictionary<string, ToolWindowPosition> ToolWindows { get; init; } = new Dictionary<string, ToolWindowPosition>(StringComparer.Ordinal);

    /// <summary>The docked tool window that fills the main window, or null.</summary>
    public string? Maximized { get; init; }

    /// <summary>The widths of the columns of each kind of table, by column.</summary>
    public IReadOnlyDictionary<string, IReadOnlyDictionary<string, int>> Columns { get; init; } =
        new Dictionary<string, IReadOnlyDictionary<string, int>>(StringComparer.Ordinal);

    /// <summary>The hidden columns of each kind of table.</summary>
    public IReadOnlyDictionary<string, IReadOnlySet<string>> HiddenColumns { get; init; } =
        new Dictionary<string, IReadOnlySet<string>>(StringComparer.Ordinal);

    public ToolWindowPosition? PositionOf(string name) => ToolWindows.GetValueOrDefault(name);

    /// <summary>Opens the window; on its side, the other docked windows close unless it is split with them.</summary>
    public WindowArrangement Opened(string name)
    {
        var opened = Of(name);
        var arranged = With(name, opened with { IsOpen = true });
        if (opened.Mode != ToolWindowMode.Docked)
            return arranged;
        foreach (var (other, position) in ToolWindows)
        {
            if (other != name && position is { IsOpen: true, Mode: ToolWindowMode.Docked } && position.Side == opened.Side
                && (opened.Share is null || position.Share is null))
                arranged = arranged.With(other, position with { IsOpen = false });
        }
        return arranged;
    }

    public WindowArrangement Hidden(string name) => With(name, Of(name) with { IsOpen = false });

    public WindowArrangement Docked(string name) => InMode(name, ToolWindowMode.Docked);

    public WindowArrangement InMode(string name, ToolWindowMode mode) => With(name, Of(name) with { Mode = mode });

    public WindowArrangement Resized(string name, int size) => With(name, Of(name) with { Size = size });

    /// <summary>Floats the window at <paramref name="bounds"/>, kept within the area.</summary>
    public WindowArrangement FloatingAt(string name, ToolWindowBounds bounds, int areaWidth, int areaHeight)
    {
        ArgumentNullException.ThrowIfNull(bounds);
        return With(name, Of(name) with { Mode = ToolWindowMode.Floating, Bounds = bounds.Within(areaWidth, areaHeight) });
    }

    /// <summary>Moves the window to <paramref name="order"/> among the windows of <paramref name="side"/>, out of any split.</summary>
    public WindowArrangement MovedTo(string name, ToolWindowSide side, int order)
    {
        var moved = Of(name);
        var arranged = With(name, moved with { Side = side, Share = null });
        return arranged.Ordered(side, name, order).Ordered(moved.Side, null, 0);
    }

    /// <summary>Docks the window beside <paramref name="other"/> on its side, the two sharing it.</summary>
    public WindowArrangement SplitWith(string other, string name)
    {
        var partner = Of(other);
        var arranged = With(other, partner with { Share = partner.Share ?? 0.5 })
            .MovedTo(name, partner.Side, partner.Order + 1);
        return arranged.With(name, arranged.Of(name) with { Mode = ToolWindowMode.Docked, IsOpen = true, Share = 0.5 });
    }

    public WindowArrangement WithMaximized(string? name) => this with { Maximized = name };

    public WindowArrangement WithColumnWidth(string kind, string column, int width)
    {
        var columns = new Dictionary<string, IReadOnlyDictionary<string, int>>(Columns, StringComparer.Ordinal);
        var widths = new Dictionary<string, int>(Columns.GetValueOrDefault(kind) ?? new Dictionary<string, int>(), StringComparer.Ordinal)
        {
            [column] = width,
        };
        columns[kind] = widths;
        return this with { Columns = columns };
    }

    public WindowArrangement WithColumnHidden(string kind, string column, bool hidden)
    {
        var all = new Dictionary<string, IReadOnlySet<string>>(HiddenColumns, StringComparer.Ordinal);
        var set = new HashSet<string>(HiddenColumns.GetValueOrDefault(kind) ?? new HashSet<string>(), StringComparer.Ordinal);
        if (hidden)
            set.Add(column);
        else
            set.Remove(column);
        all[kind] = set;
        return this with { HiddenColumns = all };
    }

    public bool Equals(WindowArrangement? other) =>
        other is not null
        && Maximized == other.Maximized
        && ToolWindows.Count == other.ToolWindows.Count
        && ToolWindows.All(pair => other.ToolWindows.TryGetValue(pair.Key, out var position) && position == pair.Value)
        && Columns.Count == other.Columns.Count
        && Columns.All(pair => other.Columns.TryGetValue(pair.Key, out var widths)
            && widths.Count == pair.Value.Count && pair.Value.All(width => widths.GetValueOrDefault(width.Key, -1) == width.Value))
        && HiddenColumns.Count == other.HiddenColumns.Count
        && HiddenColumns.All(pair => other.HiddenColumns.TryGetValue(pair.Key, out var hidden) && hidden.SetEquals(pair.Value));

    public override int GetHashCode() => HashCode.Combine(Maximized, ToolWindows.Count, Columns.Count, HiddenColumns.Count);

    ToolWindowPosition Of(string name) =>
        PositionOf(name) ?? throw new ArgumentException($"No tool window is named '{name}'.", nameof(name));

    internal WindowArrangement With(string name, ToolWindowPosition position) =>
        this with { ToolWindows = new Dictionary<string, ToolWindowPosition>(ToolWindows, StringComparer.Ordinal) { [name] = position } };

    /// <summary>Numbers the windows of a side from 0 without gaps, putting <paramref name="placed"/> at <paramref name="order"/>.</summary>
    WindowArrangement Ordered(ToolWindowSide side, string? placed, int order)
    {
        var others = ToolWindows.Where(pair => pair.Value.Side == side && pair.Key != placed)
            .OrderBy(pair => pair.Value.Order).Select(pair => pair.Key).ToList();
        if (placed is not null)
            others.Insert(Math.Clamp(order, 0, others.Count), placed);
        var windows = new Dictionary<string, ToolWindowPosition>(ToolWindows, StringComparer.Ordinal);
        for (var index = 0; index < others.Count; index++)
            windows[others[index]] = windows[others[index]] with { Order = index };
        return this with { ToolWindows = windows };
    }
}

/// <summary>Arrangements found for a default and for each scope.</summary>
public sealed class WindowArrangements
{
    WindowArrangements(WindowArrangement @default, IReadOnlyDictionary<string, WindowArrangement> byScope)
    {
        Default = @default;
        ByScope = byScope;
    }

    public WindowArrangement Default { get; }

    public IReadOnlyDictionary<string, WindowArrangement> ByScope { get; }

    /// <summary>The arrangement of <paramref name="scope"/>, else the default.</summary>
    public WindowArrangement Of(string scope) => ByScope.GetValueOrDefault(scope) ?? Default;

    public static WindowArrangements Of(WindowArrangement @default, IReadOnlyDictionary<string, WindowArrangement> byScope)
    {
        ArgumentNullException.ThrowIfNull(@default);
        ArgumentNullException.ThrowIfNull(byScope);
        return new WindowArrangements(@default, new Dictionary<string, WindowArrangement>(byScope, StringComparer.Ordinal));
    }
}

/// <summary>The tool windows an app declares, and where each starts.</summary>
public sealed class WindowLayoutDefaults
{
    readonly Dictionary<string, ToolWindowPosition> _windows = new(StringComparer.Ordinal);

    public WindowLayoutDefaults ToolWindow(string name, ToolWindowPosition position)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        ArgumentNullException.ThrowIfNull(position);
        _windows[name] = position;
        return this;
    }

    /// <summary>The arrangement the declared windows make.</summary>
    internal WindowArrangement Arrangement() => new() { ToolWindows = new Dictionary<string, ToolWindowPosition>(_windows, StringComparer.Ordinal) };
}

/// <summary>A layout kept by an earlier version of the app, read into arrangements.</summary>
public interface IEarlierWindowLayout
{
    /// <summary>The arrangements the earlier layout held, starting from <paramref name="declared"/>; null when there is none.</summary>
    ValueTask<WindowArrangements?> ReadAsync(WindowArrangement declared, CancellationToken cancellationToken);
}
