using Jalronor.Sdk.Ui.Components.Trees;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Ui.Screens.Cluster;

/// The kind list laid out into sections and tabs. <see cref="None"/>
/// until the first answer.
internal sealed record ResourceKindsLayout
{
    /// <summary>
    /// Every collection is empty, and the dictionaries compare keys ordinally like the ones a real
    /// answer carries.
    /// </summary>
    public static ResourceKindsLayout None { get; } = new()
    {
        Kinds = Array.Empty<ResourceKindView>(),
        Branches = Array.Empty<Jalronor.Sdk.Ui.Components.Trees.TreeItem>(),
        Labels = new Dictionary<string, string>(StringComparer.Ordinal),
        Named = new Dictionary<string, ResourceKindView>(StringComparer.Ordinal),
    };

    /// The kinds, grouped. The whole list, not just what each branch
    /// shows.
    public required IReadOnlyList<ResourceKindView> Kinds { get; init; }

    /// <summary>
    /// The tree's top-level items for the kinds in Kinds.
    /// </summary>
    public required IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem> Branches { get; init; }

    /// <summary>
    /// Display text keyed by ordinal string, empty until the first answer.
    /// </summary>
    public required IReadOnlyDictionary<string, string> Labels { get; init; }

    /// <summary>
    /// Each kind by its name, compared ordinally, so a tab's key finds its kind exactly.
    /// </summary>
    public required IReadOnlyDictionary<string, ResourceKindView> Named { get; init; }

    /// Whether these branches are what is already on screen.
    public bool Same { get; init; }

    /// The tabs to close — a kind that was a tab, and is now one the
    /// cluster does not have.
    public IReadOnlyList<string> Gone { get; init; } = Array.Empty<string>();
}
