using System.Collections.Immutable;
using Jalronor.Sdk.Ui.Components.Tables;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Ui.Screens.Cluster;

/// What the table laid out, sent back together with those rows.
internal sealed record ResourceTableLaid : ResourceWatchEvent
{
    /// <summary>
    /// The rows in the order the table laid them out.
    /// </summary>
    public required TableRows<ResourceRowView> Rows { get; init; }

    public required IReadOnlySet<string> Changed { get; init; }

    /// <summary>
    /// The cluster's count, which can exceed the number of rows where they were cut short.
    /// </summary>
    public required int Total { get; init; }

    /// What those rows mean, carried so they can be sent back by a
    /// listener that was busy handling something else in between.
    public required string Filter { get; init; }

    /// <summary>
    /// Set together with Refusal where the list ran out short.
    /// </summary>
    public bool IsTruncated { get; init; }

    public ResourceListRefusal? Refusal { get; init; }
}
