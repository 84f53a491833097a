using Jalronor.Sdk.Desktop.Sessions;

namespace Jalronor.Sdk.Desktop.Ui.Components.Editor;

/// <summary>
/// An editor tab group: its *Open* tabs and which of them is
/// *Selected*. Identified by a number given when the group is made;
/// what is stored in a layout is the *Selected* tab's key, which is
/// stable.
/// </summary>
public sealed class EditorWorkspaceGroup<TTab> where TTab : class, IEditorTab
{
    private readonly List<TTab> _tabs = [];

    /// <summary>
    /// The number the group was given when it was made.
    /// </summary>
    public required int Id { get; init; }

    /// <summary>
    /// The open tabs, mutated only through the methods below, so the
    /// selection stays consistent.
    /// </summary>
    public IReadOnlyList<TTab> Tabs => _tabs;

    /// <summary>
    /// The *Key* of the selected tab, or null when the group holds
    /// none. A key is stable: positions are not, as tabs close.
    /// </summary>
    public string? Selected { get; private set; }

    /// <summary>
    /// The selected tab, or null when there is none.
    /// </summary>
    public TTab? SelectedTab
    {
        get
        {
            // Selected is null only when the group holds no tab, and IndexOf gives -1 for null, so
            // an empty group yields no tab.
            var at = IndexOf(key: Selected);

            return at < 0 ? null : _tabs[at];
        }
    }

    /// <summary>
    /// The index of the tab with the given *Key*, or -1 when there is
    /// none.
    /// </summary>
    public int IndexOf(string? key) => key is null ? -1
        : _tabs.FindIndex(match: tab => string.Equals(tab.Key, key, StringComparison.Ordinal));

    /// <summary>
    /// Adds a tab to the group and selects it; a tab already open only
    /// gets selected, so it is never open twice. True only when
    /// something changed.
    /// </summary>
    internal bool Open(TTab tab)
    {
        // Keys are compared ordinally, so two tabs whose keys differ only by case are both kept.
        var added = IndexOf(key: tab.Key) < 0;

        if (added)
        {
            _tabs.Add(item: tab);
        }

        // Select is called first so the selection moves even when the tab was already open; it
        // returns false when the tab was already selected, and added still reports a new tab.
        return Select(key: tab.Key) || added;
    }

    /// <summary>
    /// Selects the tab with the given *Key* when the group holds it;
    /// true only when something changed.
    /// </summary>
    internal bool Select(string? key)
    {
        // An unknown key leaves the selection as it was, so Selected always names an open tab or
        // is null.
        if (IndexOf(key: key) < 0 || string.Equals(Selected, key, StringComparison.Ordinal))
        {
            return false;
        }

        Selected = key;

        return true;
    }

    /// <summary>
    /// Closes the tab with the given *Key*; when it is the selected one
    /// the previous tab takes over, or none when there is none left.
    /// True only when the tab was open.
    /// </summary>
    internal bool Close(string? key)
    {
        var at = IndexOf(key: key);

        if (at < 0)
        {
            return false;
        }

        _tabs.RemoveAt(index: at);

        // The removal runs first, so at now points at the tab that followed; the one before it (at
        // - 1) takes over, or the new first tab when the closed one was first. Closing the tab at
        // 2 of A, B, C, D selects B.
        if (string.Equals(Selected, key, StringComparison.Ordinal))
        {
            Selected = _tabs.Count == 0 ? null : _tabs[Math.Max(val1: at - 1, val2: 0)].Key;
        }

        return true;
    }

    /// <summary>
    /// Closes every tab matching the predicate. True only when
    /// something changed.
    /// </summary>
    internal bool CloseWhere(Func<TTab, bool> which)
    {
        var changed = false;

        // The matches are copied first because Close removes from the same list being enumerated.
        foreach (var tab in _tabs.Where(predicate: which).ToList())
        {
            changed |= Close(key: tab.Key);
        }

        return changed;
    }

    /// <summary>
    /// Moves the tab with the given *Key* to an index. True only when
    /// something changed.
    /// </summary>
    internal bool Move(string? key, int at)
    {
        var from = IndexOf(key: key);

        if (from < 0)
        {
            return false;
        }

        // An index past either end lands on the first or last place: with four tabs, 9 becomes 3
        // and -2 becomes 0.
        var to = Math.Clamp(value: at, min: 0, max: _tabs.Count - 1);

        if (to == from)
        {
            return false;
        }

        var tab = _tabs[from];

        _tabs.RemoveAt(index: from);
        _tabs.Insert(index: to, item: tab);

        return true;
    }

    /// <summary>
    /// Replaces the tabs, for when a group restores its open tabs.
    /// </summary>
    internal void Reset(IEnumerable<TTab> tabs, string? selected)
    {
        _tabs.Clear();

        foreach (var tab in tabs)
        {
            // Duplicate keys in the input are dropped, the first one kept, so a restored group
            // never holds a tab twice.
            if (IndexOf(key: tab.Key) < 0)
            {
                _tabs.Add(item: tab);
            }
        }

        // A selection that names no restored tab falls back to the first tab, or to none when the
        // group is empty.
        Selected = IndexOf(key: selected) >= 0 ? selected : _tabs.Count > 0 ? _tabs[0].Key : null;
    }
}
