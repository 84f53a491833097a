using Jalronor.Sdk.Desktop.Sessions;

namespace Jalronor.Sdk.Desktop.Ui.Components.Editor;

/// <summary>
/// The workspace holding the tab groups an editor has open.
///
/// A *Group* is a set of *Open* tabs and which of them is *Selected*,
/// identified by a number given when it is made. There is one group,
/// or two when the editor is split.
/// </summary>
public sealed class EditorWorkspace<TTab> where TTab : class, IEditorTab
{
    /// <summary>
    /// There is always at least one group: the constructor adds one, and DropEmpty only removes a
    /// group while there are two.
    /// </summary>
    private readonly List<EditorWorkspaceGroup<TTab>> _groups = [];

    /// <summary>
    /// Ids grow from here and are never reused within a layout; restoring a session starts them
    /// again at 0.
    /// </summary>
    private int _next;

    private bool _toolWindowOpen = true;

    public EditorWorkspace() => _groups.Add(item: NewGroup());

    /// <summary>
    /// The layout changed: tabs opened, closed or moved, groups split or
    /// closed, the focus moved. Fires only for a change.
    /// </summary>
    public event EventHandler? Changed;

    /// <summary>
    /// The groups, in layout order.
    /// </summary>
    public IReadOnlyList<EditorWorkspaceGroup<TTab>> Groups => _groups;

    /// <summary>
    /// The position of the group the next tab opens into.
    /// </summary>
    public int FocusedGroup { get; private set; }

    /// <summary>
    /// The group the next tab opens into.
    /// </summary>
    public EditorWorkspaceGroup<TTab> Focused => _groups[FocusedGroup];

    /// <summary>
    /// How the groups are split when there are two.
    /// </summary>
    public EditorSplitOrientation Orientation { get; private set; }

    /// <summary>
    /// The share of the space the first group takes, between 0.2 and
    /// 0.8.
    /// </summary>
    public double SplitFraction { get; private set; } = 0.5;

    /// <summary>
    /// Whether the groups are split.
    /// </summary>
    public bool IsSplit => _groups.Count > 1;

    /// <summary>
    /// No group has a tab.
    /// </summary>
    public bool IsEmpty => _groups.All(predicate: group => group.Tabs.Count == 0);

    /// <summary>
    /// Opens the tab in the focused group. A tab already open there
    /// only gets selected.
    /// </summary>
    public void Open(TTab tab)
    {
        ArgumentNullException.ThrowIfNull(argument: tab);

        Tell(changed: Focused.Open(tab: tab));
    }

    /// <summary>
    /// Closes the tab with the given *Key* in the focused group. A group
    /// that empties closes too, so no group is left holding no tab
    /// unless that is all there is.
    /// </summary>
    public void Close(string? key)
    {
        ArgumentNullException.ThrowIfNull(argument: key);

        // The single | makes both sides run, so an emptied group is dropped even when the close
        // itself did nothing.
        Tell(changed: Focused.Close(key: key) | DropEmpty());
    }

    /// <summary>
    /// Closes every tab matching the predicate, in every group that
    /// holds one that matches.
    /// </summary>
    public void CloseWhere(Func<TTab, bool> which)
    {
        ArgumentNullException.ThrowIfNull(argument: which);

        var changed = false;

        foreach (var group in _groups)
        {
            changed |= group.CloseWhere(which: which);
        }

        // DropEmpty goes first in the || so it runs even when a tab already closed.
        Tell(changed: DropEmpty() || changed);
    }

    /// <summary>
    /// Closes every tab of the focused group but the one with the given
    /// *Key*, and selects it.
    /// </summary>
    public void CloseOthers(string? key)
    {
        ArgumentNullException.ThrowIfNull(argument: key);

        var focused = Focused;

        if (focused.IndexOf(key: key) < 0)
        {
            return;
        }

        // The single | makes the selection run even when no other tab was closed, since the kept
        // tab may not have been the selected one.
        Tell(changed: focused.CloseWhere(which: tab => tab.Key != key) | focused.Select(key: key));
    }

    /// <summary>
    /// Closes the tabs of the focused group to the right of the one
    /// with the given *Key*, selecting the remaining tab when a closed
    /// one was selected.
    /// </summary>
    public void CloseToTheRight(string? key)
    {
        ArgumentNullException.ThrowIfNull(argument: key);

        var group = Focused;
        var at = group.IndexOf(key: key);

        if (at < 0)
        {
            return;
        }

        // Tabs are captured by reference before closing, as the indexes shift while closing.
        var right = group.Tabs.Skip(count: at + 1).ToHashSet();
        var covered = group.SelectedTab is TTab selected && right.Contains(item: selected);
        var changed = group.CloseWhere(which: right.Contains);

        // CloseWhere already selects a neighbour of a closed selected tab; selecting the given key
        // afterwards makes the kept tab at the boundary the selection.
        Tell(changed: (covered && group.Select(key: key)) || changed);
    }

    /// <summary>
    /// Moves the tab with the given *Key* to an index of the focused
    /// group.
    /// </summary>
    public void Move(string key, int at)
    {
        ArgumentNullException.ThrowIfNull(argument: key);

        Tell(changed: Focused.Move(key: key, at: at));
    }

    /// <summary>
    /// Opens a second group where a tab is dragged to the right edge of
    /// the bar: the tab opens there too, the groups open side by side.
    /// A split already open only opens the tab in the other group.
    /// </summary>
    public void SplitRight(string? key) => Split(key: key, orientation: EditorSplitOrientation.Right);

    /// <summary>
    /// Opens a second group where a tab is dragged to the bottom edge of
    /// the bar: the tab opens there too, the groups open one above the
    /// other. A split already open only opens the tab in the other
    /// group.
    /// </summary>
    public void SplitDown(string? key) => Split(key: key, orientation: EditorSplitOrientation.Down);

    /// <summary>
    /// Moves the tab with the given *Key* from the focused group to the
    /// other one, dropping the split when one of them empties.
    /// </summary>
    public void MoveToOtherGroup(string? key)
    {
        ArgumentNullException.ThrowIfNull(argument: key);

        var from = Focused;
        var at = from.IndexOf(key: key);

        if (!IsSplit || at < 0)
        {
            return;
        }

        // With a split there are exactly two groups, so 1 - FocusedGroup is the other one: 0 gives
        // 1 and 1 gives 0.
        var to = _groups[1 - FocusedGroup];
        var tab = from.Tabs[at];

        from.Close(key: key);
        to.Open(tab: tab);

        // Focus follows the tab; DropEmpty may remove a group and reset this to 0.
        FocusedGroup = _groups.IndexOf(item: to);

        DropEmpty();
        // Always reported: the checks above mean the tab did move.
        Tell(changed: true);
    }

    /// <summary>
    /// Focuses a group by its position; the next tab opens there.
    /// </summary>
    public void Focus(int group)
    {
        if (group < 0 || group >= _groups.Count || group == FocusedGroup)
        {
            return;
        }

        FocusedGroup = group;

        Tell(changed: true);
    }

    /// <summary>
    /// Closes the second group, its tabs moving to the first one, where
    /// the focused group's selection holds. No-op when the groups are
    /// not split.
    /// </summary>
    public void Unsplit()
    {
        if (!IsSplit)
        {
            return;
        }

        var first = _groups[0];
        // Read before the merge, so when the second group had focus, its selected tab stays
        // selected in the merged group.
        var kept = Focused.Selected;

        // The first group's tabs come first; a tab open in both groups is kept once by Reset.
        first.Reset(tabs: first.Tabs.Concat(second: _groups[1].Tabs).ToArray(), selected: kept);

        _groups.RemoveAt(index: 1);

        FocusedGroup = 0;

        Tell(changed: true);
    }

    /// <summary>
    /// Moves the border to a share of the space, between 0.2 and 0.8,
    /// written by the split as the user drags it.
    /// </summary>
    public void ResizeSplit(double share)
    {
        // NaN fails every comparison and would get past the clamp, so it is turned into the
        // default half.
        var fraction = double.IsNaN(d: share)
            ? 0.5
            : Math.Clamp(value: share, min: 0.2, max: 0.8);

        if (fraction.Equals(SplitFraction))
        {
            return;
        }

        SplitFraction = fraction;

        Tell(changed: true);
    }

    /// <summary>
    /// The layout, for the editor's session.
    /// </summary>
    public EditorSession<TTab> ToSession() => EditorSession<TTab>.Of(
        groups: _groups.Select(selector: group => EditorTabGroup<TTab>.Of(
            tabs: group.Tabs,
            selected: group.Selected)),
        focusedGroup: FocusedGroup,
        orientation: Orientation,
        toolWindowOpen: _toolWindowOpen);

    /// <summary>
    /// Restores a layout, for when the project is loaded.
    /// </summary>
    public void FromSession(EditorSession<TTab> session)
    {
        ArgumentNullException.ThrowIfNull(argument: session);

        // Nothing guarantees the session holds a group; when it holds none, an empty one is added
        // below so Focused and the clamp have a group to rely on.
        _groups.Clear();
        _next = 0;

        foreach (var layout in session.Groups)
        {
            var group = NewGroup();

            group.Reset(tabs: layout.Tabs, selected: layout.Selected);

            _groups.Add(item: group);
        }

        if (_groups.Count == 0)
        {
            _groups.Add(item: NewGroup());
        }

        // A saved focus beyond the restored groups is pulled into range: 3 with two groups becomes
        // 1.
        FocusedGroup = Math.Clamp(value: session.FocusedGroup, min: 0, max: _groups.Count - 1);
        Orientation = session.Orientation;
        _toolWindowOpen = session.ToolWindowOpen;

        Tell(changed: true);
    }

    private void Split(string? key, EditorSplitOrientation orientation)
    {
        ArgumentNullException.ThrowIfNull(argument: key);

        var from = Focused;
        var at = from.IndexOf(key: key);

        if (at < 0)
        {
            return;
        }

        // A second split reuses the existing other group instead of adding a third.
        if (!IsSplit)
        {
            _groups.Add(item: NewGroup());
        }

        var to = _groups[1 - FocusedGroup];

        // The tab stays open in the group it came from too, so it is open in both.
        to.Open(tab: from.Tabs[at]);

        FocusedGroup = _groups.IndexOf(item: to);
        Orientation = orientation;

        Tell(changed: true);
    }

    private bool DropEmpty()
    {
        EditorWorkspaceGroup<TTab>? empty = null;

        if (IsSplit)
        {
            // At most one group is dropped per call; with two groups, only one can have emptied
            // from a single close.
            empty = _groups.FirstOrDefault(predicate: group => group.Tabs.Count == 0);
        }

        if (empty is null)
        {
            return false;
        }

        _groups.Remove(item: empty);

        // After a drop only one group is left, so focus can only be 0.
        FocusedGroup = 0;

        return true;
    }

    private void Tell(bool changed)
    {
        if (changed)
        {
            Changed?.Invoke(sender: this, e: EventArgs.Empty);
        }
    }

    /// <summary>
    /// A group with the next number.
    /// </summary>
    private EditorWorkspaceGroup<TTab> NewGroup() => new() { Id = _next++ };
}
