using System.Globalization;
using System.Linq;
using ZenvoMex.Contracts.Resources;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Ui.Components.Trees;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// Shapes the groups we already hold into rows the tree can draw: a group whose counting is still
/// missing waits with no count hint, one whose answer arrived as someone else's is counted again,
/// and a group we hold nothing for is left out of Shown instead of failing the list.
/// </summary>
internal sealed class LayResourceTreeHandler(
    IStringLocalizer<ResourceTree> text)
    : IQueryHandler<LayResourceTree, ResourceTreeLayout>
{
    /// <summary>
    /// Lays out the tree for one query, reusing the previous layout's pieces where nothing they
    /// depend on changed, and lists which counts to start and which to stop.
    /// </summary>
    public Task<ResourceTreeLayout> HandleAsync(LayResourceTree query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(query.Items, nameof(query));
        ArgumentNullException.ThrowIfNull(query.Kinds, nameof(query));
        ArgumentNullException.ThrowIfNull(query.Expanded, nameof(query));
        ArgumentNullException.ThrowIfNull(query.Counts, nameof(query));

        var before = query.Before;
        // The name index is rebuilt only when the kinds list is a different instance; the same
        // instance reuses the previous index, so a kinds list changed in place would go unnoticed.
        // A duplicate name keeps the last entry, as the kinds layout does.
        var named = before is null || !ReferenceEquals(before.Kinds, query.Kinds)
            ? query.Kinds.GroupBy(kind => kind.Name, StringComparer.Ordinal).ToDictionary(same => same.Key, same => same.Last(), StringComparer.Ordinal)
            : before.Named;
        var shown = new Dictionary<string, ResourceKindView>(StringComparer.Ordinal);
        // Without a context nothing is shown, so every held count lands in Stop and nothing is
        // started.
        if (query.Context is not null)
        {
            Walk(query.Items, query.Expanded, named, shown);
        }
        var stop = new List<string>();
        // A count is stopped when its kind is no longer shown or it answers for another context or
        // namespace; the same count can then be started again below for the current one.
        foreach (var (key, count) in query.Counts)
        {
            if (!shown.TryGetValue(key, out var kind) || !Answers(count, query, kind))
            {
                stop.Add(key);
            }
        }
        var start = new List<(ResourceKindView Kind, string? Space)>();
        foreach (var kind in shown.Values)
        {
            // A shown kind starts a count when none is held or the held one answers for somewhere
            // else, so switching namespace restarts only the namespaced kinds.
            if (!query.Counts.TryGetValue(kind.Name, out var count) || !Answers(count, query, kind))
            {
                start.Add((kind, SpaceOf(kind, query)));
            }
        }
        // Keys are compared by reference, so an item equal in value but a different instance is a
        // different entry.
        var hinted = new Dictionary<TreeItem, TreeItem>(ReferenceEqualityComparer.Instance);
        var hintedWith = new Dictionary<string, ResourceCount>(StringComparer.Ordinal);
        var laying = new Laying(query, named, before, hinted, hintedWith, text);
        var items = new TreeItem[query.Items.Count];
        // The previous rows are reusable only while the expanded set is the same instance and
        // every top item came back as the very item laid last time.
        var same = before is not null && ReferenceEquals(before.Rows.Expanded, query.Expanded);
        for (var index = 0; index < items.Length; index++)
        {
            items[index] = laying.Hint(query.Items[index]);
            // Short-circuits once a difference is found, but hinting still runs for every item so
            // Hinted and HintedWith stay complete.
            same = same && before!.Hinted.TryGetValue(query.Items[index], out var kept) && ReferenceEquals(kept, items[index]);
        }
        // A differing count catches items that were laid last time but are gone now.
        same = same && before!.Hinted.Count == hinted.Count;
        return Task.FromResult(new ResourceTreeLayout
        {
            Rows = same ? before!.Rows : TreeRows.Of(items, query.Expanded),
            Context = query.Context,
            Namespace = query.Namespace,
            Start = start,
            Stop = stop,
            Hinted = hinted,
            HintedWith = hintedWith,
            Named = named,
            Kinds = query.Kinds,
        });
    }

    /// <summary>
    /// The kinds the items on screen show: an item whose key names a kind is that kind, an
    /// expanded group adds the kinds under it, and a collapsed group adds none.
    /// </summary>
    private static void Walk(
        IReadOnlyList<TreeItem> items, IReadOnlySet<string> expanded,
        IReadOnlyDictionary<string, ResourceKindView> named,
        Dictionary<string, ResourceKindView> shown)
    {
        foreach (var item in items)
        {
            // A leaf adds its kind only when its key is a known kind name; other leaves are
            // skipped silently.
            if (item.Children is not { } here)
            {
                if (named.TryGetValue(item.Key, out var kind))
                {
                    shown[item.Key] = kind;
                }
                continue;
            }
            // A collapsed group contributes nothing, so kinds under it are not counted until it
            // opens.
            if (expanded.Contains(item.Key))
            {
                Walk(here, expanded, named, shown);
            }
        }
    }

    /// <summary>
    /// Which namespace a listing answers for: the one asked for by a kind with a namespace of its
    /// own, and the whole cluster from one that has none. Null when a kind holding a namespace
    /// names none.
    /// </summary>
    private static string? SpaceOf(ResourceKindView kind, LayResourceTree query)
        => kind.IsNamespaced ? query.Namespace : null;

    /// <summary>
    /// Whether a count was read of the cluster and the selected namespace this kind is listed in:
    /// a count filed under another context or namespace is somebody else's answer.
    /// </summary>
    private static bool Answers(KindCount count, LayResourceTree query, ResourceKindView kind)
        => string.Equals(count.Context, query.Context, StringComparison.Ordinal)
           && string.Equals(count.Namespace, SpaceOf(kind, query), StringComparison.Ordinal);

    /// <summary>
    /// The walk that puts each kind's count hint on the tree, reusing the previous layout's item
    /// where its count is unchanged, or for a group, where every child kept its own.
    /// </summary>
    private sealed class Laying(
        LayResourceTree query, IReadOnlyDictionary<string, ResourceKindView> named,
        ResourceTreeLayout? before, Dictionary<TreeItem, TreeItem> hinted,
        Dictionary<string, ResourceCount> hintedWith, IStringLocalizer<ResourceTree> text)
    {
        public TreeItem Hint(TreeItem item)
        {
            TreeItem result;
            if (item.Children is { } children)
            {
                var kept = new TreeItem[children.Count];
                // A group is reused only when every child came back as the same instance laid last
                // time and the child count matches.
                var same = before is not null
                           && before.Hinted.TryGetValue(item, out var left)
                           && left.Children?.Count == children.Count;
                for (var index = 0; index < children.Count; index++)
                {
                    kept[index] = Hint(children[index]);
                    // Indexing before.Hinted again is only reached while same is still true, so
                    // the earlier lookup has already succeeded.
                    same = same && ReferenceEquals(before!.Hinted[item].Children![index], kept[index]);
                }
                result = same ? before!.Hinted[item] : item with { Children = kept };
            }
            else
            {
                var count = CountOf(item.Key);
                // Recorded even when null, so the next layout can tell an unchanged missing count
                // from a new one.
                hintedWith[item.Key] = count;
                // Reuses the earlier hinted leaf only when the count record compares equal to the
                // one it was hinted with.
                result = before is not null
                         && before.Hinted.TryGetValue(item, out var kept)
                         && before.HintedWith.TryGetValue(item.Key, out var held)
                         && held == count
                    ? kept
                    : Hinted(item, count);
            }
            hinted[item] = result;
            return result;
        }

        /// <summary>
        /// A count answering for another context or namespace reads as no count at all, leaving the
        /// item without a hint.
        /// </summary>
        private ResourceCount? CountOf(string key)
            => named.TryGetValue(key, out var kind)
               && query.Counts.TryGetValue(key, out var count)
               && Answers(count, query, kind)
                ? count.Last
                : null;

        private TreeItem Hinted(TreeItem item, ResourceCount? count)
        {
            // A missing count and a refused one both clear any earlier hint rather than keep a
            // stale number.
            if (count is null || count.Refusal is not null)
            {
                return item with { Hint = null, HintAttributes = null };
            }
            // Mutes only an exact zero; a truncated zero still may hide items. An item already
            // muted stays muted.
            return item with
            {
                Muted = item.Muted || count is { Count: 0, IsTruncated: false },
                Hint = count.IsTruncated ? text["ResourceTree_CountCut", count.Count].Value : text["ResourceTree_Count", count.Count].Value,
                HintAttributes = new Dictionary<string, object?>
                {
                    ["data-count"] = count.Count.ToString(CultureInfo.InvariantCulture),
                    ["data-truncated"] = count.IsTruncated ? "true" : "false",
                },
            };
        }
    }
}
