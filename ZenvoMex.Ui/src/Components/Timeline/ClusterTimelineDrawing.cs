using System.Collections.Frozen;
using ZenvoMex.Contracts.Metrics;
using Jalronor.Sdk.Ui.Components.Charts;
using ZenvoMex.Ui.Components.Metrics;
using Jalronor.Sdk.Ui.Components.Tables;

namespace ZenvoMex.Ui.Components.Timeline;

/// <summary>What the cluster timeline draws: its window, filters, sort, lanes and rows.</summary>
public sealed record ClusterTimelineDrawing
{
    /// <summary>Newest at the top.</summary>
    public static readonly TableSort TheFirstSort = TableSort.By("when", System.ComponentModel.ListSortDirection.Descending);

    public required UsageWindow Window { get; init; }
    public required bool Following { get; init; }
    /// <summary>
    /// To is the right edge. From is always To minus the span of Window, so moving To slides the
    /// whole window without changing its width.
    /// </summary>
    public required DateTimeOffset To { get; init; }
    public required TimelineFilters Filters { get; init; }
    public required TableSort Sort { get; init; }
    /// <summary>
    /// Before never sets this flag, so a fresh drawing starts with it false.
    /// </summary>
    public bool Read { get; init; }
    /// <summary>Only what happened since this moment. Unset means "don't narrow".</summary>
    public DateTimeOffset? Since { get; init; }
    /// <summary>There is <i>anything</i> to lay this out from.</summary>
    public bool Any { get; init; }
    /// <summary>Every row that survived the filters, in the order they were placed.</summary>
    public IReadOnlyList<TimelineRow> Rows => Listed;
    /// <summary>The lanes, top to bottom.</summary>
    public TimeLanesLayout Lanes { get; init; }
    /// <summary>The key of the open drawer's row.</summary>
    public string? Selected { get; init; }

    /// <summary>The left edge — derived from <see cref="To"/> and the span of <see cref="Window"/>.</summary>
    public DateTimeOffset From => To - ClusterOverview.SpanOf(Window);

    // Internals — the derived detail recompiles onto these without recomputing the lanes.
    internal TimelineRow[] Listed { get; init; } = [];
    /// <summary>The rows shown as an arrow.</summary>
    internal TimelineRow[] Written { get; init; } = [];
    /// <summary>
    /// This maps each row key to that row's index in Listed. It starts out empty, so PlaceOf gives
    /// -1 and RowOf gives null for every key until rows are placed.
    /// </summary>
    internal FrozenDictionary<string, int> Places { get; init; } = FrozenDictionary<string, int>.Empty;
    // The lanes and the query they were cut from.
    internal IReadOnlyList<TimeLane> Grouped { get; init; } = [];
    /// <summary>
    /// The query this drawing was laid out from. It is null in a value made by Before, so read it
    /// only after a recompute has filled it in.
    /// </summary>
    internal LayClusterTimeline Of { get; init; } = null!;
    /// <summary>Which recompute produced this value.</summary>
    internal long Ticket { get; init; }

    /// <summary>A drawing for this window, filters and sort, before anything is laid out.</summary>
    public static ClusterTimelineDrawing Before(UsageWindow window, bool following, DateTimeOffset to, TimelineFilters filters, TableSort sort) =>
        new()
        {
            Window = window,
            Following = following,
            To = to,
            Filters = filters ?? throw new ArgumentNullException(nameof(filters)),
            Sort = sort ?? throw new ArgumentNullException(nameof(sort)),
        };

    /// <summary>The placement of the row with this key, or <c>-1</c>.</summary>
    public int PlaceOf(string? key) => key is not null && Places.TryGetValue(key, out var i) ? i : -1;

    /// <summary>The row with this key, or <see langword="null"/>.</summary>
    public TimelineRow? RowOf(string? key)
    {
        // Places maps a row key to its index in Listed, so a found place is always a valid index
        // into Listed. A null key or an unknown key gives -1.
        var i = PlaceOf(key);
        // Listed and Places must be set together. A Places entry that points past the end of
        // Listed would throw here instead of returning null.
        return i < 0 ? null : Listed[i];
    }
}
