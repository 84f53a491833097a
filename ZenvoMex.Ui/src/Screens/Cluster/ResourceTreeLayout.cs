using Jalronor.Sdk.Ui.Components.Trees;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// Names and hints the tree its <see cref="ClusterBrowser"/> built. The names give the providers the
/// item its children belong to rather than its text; the hints give the overlay the names are not
/// for.
/// </summary>
internal sealed record ResourceTreeLayout
{
    public required TreeRows Rows { get; init; }

    public required string Context { get; init; }

    public required string Namespace { get; init; }

    public required IReadOnlyList<(ResourceKindView Kind, string Namespace)> Start { get; init; }

    public required IReadOnlyList<string> Stop { get; init; }

    internal required IReadOnlyDictionary<TreeItem, TreeItem> Hinted { get; init; }

    internal required IReadOnlyDictionary<string, ResourceCount>? HintedWith { get; init; }

    internal required IReadOnlyDictionary<string, ResourceKindView> Named { get; init; }

    internal required IReadOnlyList<ResourceKindView> Kinds { get; init; }
}
