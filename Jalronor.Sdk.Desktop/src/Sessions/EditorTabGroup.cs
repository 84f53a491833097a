namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>
/// One group of an editor session: its tabs in order and the key of the one in view.
/// </summary>
public sealed record EditorTabGroup<TTab>
    where TTab : IEditorSessionTab
{
    /// <summary>The tabs, in the order they stand.</summary>
    public required IReadOnlyList<TTab> Tabs { get; init; }

    /// <summary>The key of the tab in view, or null when none is.</summary>
    public string? Selected { get; init; }

    public static EditorTabGroup<TTab> Of(IEnumerable<TTab> tabs, string? selected)
    {
        ArgumentNullException.ThrowIfNull(tabs);
        return new EditorTabGroup<TTab> { Tabs = [.. tabs], Selected = selected };
    }

    public bool Equals(EditorTabGroup<TTab>? other) =>
        other is not null && Selected == other.Selected && Tabs.SequenceEqual(other.Tabs);

    public override int GetHashCode() => HashCode.Combine(Selected, Tabs.Count);
}
