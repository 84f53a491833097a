namespace ZenvoMex.Contracts.Resources;

/// <summary>
/// One row of the resource-browser list: the shared identity/lifecycle summary
/// (via <see cref="Item"/>) plus the optional Node-only live-usage telemetry (<see cref="Usage"/>).
///
/// The rows-change diff is keyed by the row's <see cref="Key"/> (<c>Namespace/Name</c> — names are
/// unique per kind scope only), so a renamed row replaces its old entry instead of
/// leaking it. <c>Key</c> is computed, nothing stored, so the record's auto-<c>Equals</c>/<c>GetHashCode</c>
/// span only <c>Item</c>/<c>Usage</c>.
/// </summary>
public sealed record ResourceRowView
{
    /// <summary>
    /// Key is derived from this item's Namespace and Name, so replacing Item with a different pair
    /// changes the row's identity in the diff.
    /// </summary>
    public required ResourceSummaryView Item { get; init; }

    /// <summary>
    /// Live Node telemetry; <c>null</c> on every non-Node
    /// row.
    /// </summary>
    public ResourceRowUsageView? Usage { get; init; }

    /// <summary>
    /// The rows-change diff identity — <c>Namespace/Name</c>. Computed (not stored) from
    /// <c>Item</c>.
    /// </summary>
    public string Key => KeyOf(Item.Namespace, Item.Name);

    /// <summary>
    /// The single source of truth for the <c>Namespace/Name</c> identity string, shared with
    /// callsites that hold the tuple but not a <c>ResourceRowView</c>, rather than a duplicated
    /// expression that could drift.
    /// </summary>
    /// <remarks>
    /// Identity is kind-scoped (namespaced kinds within one list, cluster-scoped kinds the bare
    /// name with an empty namespace segment).
    /// </remarks>
    public static string KeyOf(string @namespace, string name)
    {
        // Example: KeyOf("default", "web") gives "default/web". A null part concatenates as an
        // empty string rather than throwing.
        return @namespace + "/" + name;
    }
}
