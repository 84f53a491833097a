namespace Jalronor.Sdk.Ui.Components.Trees;

/// <summary>
/// What a <see cref="Tree"/> shows, laid out once off the renderer: the items, and which of them
/// are open. Handed over whole, so a tree drawn again from the same rows compares by reference.
/// </summary>
public sealed class TreeRows
{
    private TreeRows(IReadOnlyList<TreeItem> items, IReadOnlySet<string> expanded)
    {
        Items = items;
        Expanded = expanded;
    }

    /// <summary>A tree with nothing in it.</summary>
    public static TreeRows Empty { get; } = new([], new HashSet<string>(StringComparer.Ordinal));

    public IReadOnlyList<TreeItem> Items { get; }

    /// <summary>The keys of the open branches, the very set given to <see cref="Of"/>.</summary>
    public IReadOnlySet<string> Expanded { get; }

    public static TreeRows Of(IReadOnlyList<TreeItem> items, IReadOnlySet<string> expanded)
    {
        ArgumentNullException.ThrowIfNull(items);
        ArgumentNullException.ThrowIfNull(expanded);
        return new(items, expanded);
    }
}
