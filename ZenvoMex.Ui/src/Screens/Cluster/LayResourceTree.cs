using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Ui.Components.Trees;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>Lays resource instances out as tree items, in the screen's own hierarchy.</summary>
internal sealed record LayResourceTree : IQuery<ResourceTreeLayout>
{
    /// <summary>The instances, in the order the tree is to show them.</summary>
    public required IReadOnlyList<TreeItem> Items { get; init; }

    /// <summary>The kinds whose instances these are.</summary>
    public required IReadOnlyList<ResourceKindView> Kinds { get; init; }

    /// <summary>The branch keys that are expanded.</summary>
    public required IReadOnlySet<string> Expanded { get; init; }

    /// <summary>The tenant the list is for.</summary>
    public string? Context { get; init; }

    /// <summary>The namespace the list is bound to, if any.</summary>
    public string? Namespace { get; init; }

    /// <summary>How many instances of each kind are <see cref="Items"/> – the per-kind badges.</summary>
    public required IReadOnlyDictionary<string, KindCount> Counts { get; init; }

    /// <summary>The layout laid out last time – equal inputs reuse its unchanged items.</summary>
    public ResourceTreeLayout? Before { get; init; }
}
