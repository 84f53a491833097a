namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>
/// What the editor of one project keeps between runs: its groups of tabs, which group has the
/// focus, how the groups are split and whether the tool window was open.
/// </summary>
public sealed record EditorSession<TTab>
    where TTab : IEditorSessionTab
{
    /// <summary>A first opening: one empty group.</summary>
    public static EditorSession<TTab> Fresh { get; } = Of([EditorTabGroup<TTab>.Of([], null)], 0, EditorSplitOrientation.Side, true);

    public required IReadOnlyList<EditorTabGroup<TTab>> Groups { get; init; }

    public int FocusedGroup { get; init; }

    public EditorSplitOrientation Orientation { get; init; }

    public bool ToolWindowOpen { get; init; }

    public static EditorSession<TTab> Of(
        IEnumerable<EditorTabGroup<TTab>> groups, int focusedGroup, EditorSplitOrientation orientation, bool toolWindowOpen)
    {
        ArgumentNullException.ThrowIfNull(groups);
        return new EditorSession<TTab>
        {
            Groups = [.. groups],
            FocusedGroup = focusedGroup,
            Orientation = orientation,
            ToolWindowOpen = toolWindowOpen,
        };
    }

    public bool Equals(EditorSession<TTab>? other) =>
        other is not null
        && FocusedGroup == other.FocusedGroup
        && Orientation == other.Orientation
        && ToolWindowOpen == other.ToolWindowOpen
        && Groups.SequenceEqual(other.Groups);

    public override int GetHashCode() => HashCode.Combine(Groups.Count, FocusedGroup, Orientation, ToolWindowOpen);
}
