using System.Collections.Generic;

namespace ZenvoMex.Contracts.Resources;

/// <summary>
/// Markup-ready rows (view types only) for the resource-browser table.
///
/// Rows are keyed `Namespace/Name` — names are unique per kind scope only — and
/// <see cref="Changed"/> lists those keys so the surface diffs without rehashing every row.
/// </summary>
public sealed record ResourceRowsLaid : ResourceWatchEvent
{
    /// <summary>
    /// Required and never null; an empty list is the shape of an empty table.
    /// </summary>
    public required IReadOnlyList<ResourceRowView> Rows { get; init; }

    /// <summary>
    /// Entries are ResourceRowView.Key strings, so they match rows only when both sides build keys
    /// through ResourceRowView.KeyOf.
    /// </summary>
    public required IReadOnlySet<string> Changed { get; init; }

    public required int Total { get; init; }

    public required string Filter { get; init; }

    /// <summary>
    /// True when the table applied its row-batch cap, i.e. fewer rows are carried than matched;
    /// false when every matching row fit. Distinct from <see cref="Filter"/>: truncation is
    /// a row-batcher cap, not a text filter.
    /// </summary>
    public bool IsTruncated { get; init; }

    /// <summary>
    /// Why the list is absent. The whole list is single-scope, so its refusal is per-list,
    /// not per-row.
    /// </summary>
    public ResourceListRefusal? Refusal { get; init; }
}
