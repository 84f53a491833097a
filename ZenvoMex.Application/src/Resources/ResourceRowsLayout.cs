using System.ComponentModel;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// The laying of one resource kind's summaries, kept across the delivery of their updates.
///
/// This holds what was summarised, reports which rows the delivery added or changed, and gives the
/// previous row where a summary and its usage did not change, so that the rows beside a changed one
/// stand as they are.
/// </summary>
internal sealed class ResourceRowsLayout
{
    private const string ThePods = "Pods";
    private const string TheNodes = "Nodes";

    private readonly string? _kind;
    private readonly Dictionary<string, ResourceSummaryView> _items = new(StringComparer.Ordinal);
    private readonly HashSet<string> _changed = new(StringComparer.Ordinal);
    private Dictionary<string, ResourceRowView> _laid = new(StringComparer.Ordinal);

    private IReadOnlyDictionary<string, ResourceRowUsageView> _usage =
        new Dictionary<string, ResourceRowUsageView>(StringComparer.Ordinal);

    private ResourceUsageView? _joinedUsage;

    private bool _truncated;
    private ResourceListRefusal? _refusal;

    /// <summary>A layout for the kind named.</summary>
    public ResourceRowsLayout(string? kind) => _kind = kind;

    /// <summary>A kind's items, as its list delivered them.</summary>
    public void Take(ResourceList list)
    {
        // Take replaces the whole set, and a full listing marks nothing as changed, so marks left
        // over from earlier watch events are dropped here.
        _items.Clear();
        _changed.Clear();
        foreach (var item in list.Items)
        {
            // Rows are keyed by namespace and name; if the list holds the same key twice, the
            // later item wins.
            _items[ResourceRowView.KeyOf(item.Namespace, item.Name)] = item;
        }

        // The truncation flag gates Apply: while it is set, a watch can only update items this
        // list delivered.
        _truncated = list.IsTruncated;
        _refusal = list.Refusal;
    }

    /// <summary>A kind's items, as a change to them reports what a watch turned.</summary>
    public void Apply(ResourceChange change)
    {
        var key = ResourceRowView.KeyOf(change.Item.Namespace, change.Item.Name);
        switch (change.Kind)
        {
            case ResourceChangeKind.Deleted:
                _items.Remove(key);
                // Drops the mark with the item, so Lay never reports a key that is no longer held.
                _changed.Remove(key);
                break;

            case var _ when _truncated && !_items.ContainsKey(key):
                // A kind too numerous to list is kept to the items its list delivered: an item the list
                // left out is not taken in from a watch, so the surface stays within its bound.
                break;

            default:
                _items[key] = change.Item;
                _changed.Add(key);
                break;
        }
    }

    /// <summary>Lays the kind against what it is cost, when its cost has changed since it was laid.</summary>
    public void Join(ResourceUsageView? usage)
    {
        // This compares by reference. Passing the same usage instance again, or null again, keeps
        // the joined figures; a new instance is rejoined even if its content is equal.
        if (ReferenceEquals(usage, _joinedUsage))
        {
            return;
        }

        _joinedUsage = usage;
        // Usage that is absent joins nothing, and neither does any kind besides Pods
        // and Nodes. The rows then carry null usage.
        IReadOnlyDictionary<NamedResource, ResourceRowUsageView> joined = usage is null
            ? new Dictionary<NamedResource, ResourceRowUsageView>()
            : _kind switch
            {
                ThePods => UsageRow.OfPods(usage),
                TheNodes => UsageRow.OfNodes(usage),
                _ => new Dictionary<NamedResource, ResourceRowUsageView>(),
            };

        _usage = joined.ToDictionary(row => ResourceRowView.KeyOf(row.Key.Namespace, row.Key.Name), row => row.Value, StringComparer.Ordinal);
    }

    /// <summary>The kind's items, laid in the order given.</summary>
    public ResourceRowsLaid Lay(string filter, IReadOnlyList<ResourceOrdering> order, bool mark)
    {
        var previous = _laid;
        var laid = new Dictionary<string, ResourceRowView>(StringComparer.Ordinal);
        var rows = new List<ResourceRowView>(_items.Count);
        foreach (var (id, item) in _items)
        {
            // An empty filter keeps every item. Otherwise only the name is matched, ignoring case,
            // and never the namespace.
            if (filter.Length > 0 && !item.Name.Contains(filter, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var usage = _usage.GetValueOrDefault(id);
            // A row is reused only when its item is the same instance and its usage is equal. An
            // Apply that brings a fresh instance builds a new row even if nothing in it differs.
            var row = previous.TryGetValue(id, out var before) && ReferenceEquals(before.Item, item) && Equals(before.Usage, usage)
                ? before
                : new ResourceRowView { Item = item, Usage = usage };
            laid[id] = row;
            rows.Add(row);
        }

        // Ordered by every ordering in turn, the name after them all.
        rows.Sort((x, y) => Compare(order, x, y));

        var changed = new HashSet<string>(StringComparer.Ordinal);
        if (mark)
        {
            // Only marked keys that survived the filter are reported. With mark off, none are
            // reported.
            changed.UnionWith(_changed.Where(laid.ContainsKey));
        }

        // Marks are cleared on every lay, whether reported or not, so each change is reported at
        // most once.
        _changed.Clear();
        _laid = laid;

        return new ResourceRowsLaid
        {
            Rows = rows,
            Changed = changed,
            Total = _items.Count,
            Filter = filter,
            IsTruncated = _truncated,
            Refusal = _refusal,
        };
    }

    private static int Compare(IReadOnlyList<ResourceOrdering> order, ResourceRowView x, ResourceRowView y)
    {
        foreach (var ordering in order)
        {
            var compared = CompareBy(ordering, x, y);
            if (compared != 0)
            {
                // Only a non-zero result is negated, so the name tie-break in Compare stays
                // ascending whatever the direction.
                return ordering.Descending ? -compared : compared;
            }
        }

        return ResourceOrder.ByName.Compare(x.Item, y.Item);
    }

    /// <summary>Lays one item against another by a single ordering.</summary>
    private static int CompareBy(ResourceOrdering ordering, ResourceRowView x, ResourceRowView y) => ordering.Column switch
    {
        // An age runs opposite to the time it is counted from.
        ResourceColumn.Age => ResourceOrder.CompareBy(ResourceColumn.Age, y.Item, x.Item),
        var column when UsageOrder.Measures(column) =>
            UsageOrder.CompareBy(column, x.Usage, y.Usage, ordering.Descending ? ListSortDirection.Descending : ListSortDirection.Ascending),
        var column => ResourceOrder.CompareBy(column, x.Item, y.Item),
    };
}
