using System.Collections.Frozen;
using System.Globalization;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Ui.Components.Charts;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using ZenvoMex.Contracts.Timeline;
using ZenvoMex.Ui.Components.Metrics;
using ZenvoMex.Ui.Components.Tables;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Timeline;

/// <summary>
/// Lays the timeline out once for a <see cref="ClusterTimeline"/> load: flattens it into the
/// server-ordered rows, groups the timed entries into one lane per resource and draws those
/// lanes, and reconciles a pressed chart marker with the picked row.
/// </summary>
/// <remarks>
/// The rows are rewritten only when the server returned a new timeline, and re-ordered only
/// when the timeline or the sort changed. The grouping is redone when the timeline or the
/// window's right-hand edge changed; the lanes are redrawn when the grouping, the window or
/// the current time changed.
///
/// <paramref name="text"/> is the subscribing scope's resource accessor, so the running-total
/// labels and messages switch language with it — a cached one would leave the grid in the
/// language of the first request.
/// </remarks>
internal sealed class LayClusterTimelineHandler(
    IStringLocalizer<ClusterTimeline> text,
    TimeProvider clock)
    : IQueryHandler<LayClusterTimeline, ClusterTimelineDrawing>
{
    /// <inheritdoc />
    public Task<ClusterTimelineDrawing> HandleAsync(LayClusterTimeline query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var previous = query.Previous;
        // Previous is stripped so the drawing's Of does not hold the earlier drawing, which would
        // otherwise hold its own Previous, chaining every drawing ever made.
        var key = query with { Previous = null };
        var timeline = query.Timeline;
        if (timeline is null)
        {
            // Without a timeline only the requested settings and the selection are carried;
            // nothing is read yet.
            return Task.FromResult(ClusterTimelineDrawing.Before(query.Window, query.Following, query.To, query.Filters, query.Sort) with
            {
                Selected = query.Selected,
                Of      = key
            });
        }

        var basis = previous?.Of;
        // Reference equality is deliberate: every server load yields a new timeline object, so a
        // reload with identical content is still rewritten, while re-renders of the same load
        // reuse the earlier rows.
        var sameTimeline = basis is not null && ReferenceEquals(basis.Timeline, timeline);
        var sameOrder = sameTimeline && basis!.Sort.SameAs(query.Sort);

        // Rows are reused only for the same timeline object, so a language change alone does not
        // rewrite them.
        var written = sameTimeline ? previous!.Written : Written(timeline);
        var listed = sameOrder ? previous!.Listed : Ordered(written, query);

        // Grouping depends on the right-hand edge because open entries are stretched to it.
        var grouped = sameTimeline && basis!.To == query.To
            ? previous!.Grouped
            : Grouped(timeline, query.To);

        // The window's left-hand edge is derived from its right-hand one and the span, not kept
        // as state.
        var from = query.To - ClusterOverview.SpanOf(query.Window);
        // Lanes are reused only when the grouping is the very instance taken from the previous
        // drawing, so a regrouping always redraws even if window and time are unchanged.
        var lanes = ReferenceEquals(grouped, previous?.Grouped)
                    && previous?.Lanes is { } shown
                    && basis!.Window == query.Window
                    && basis.Now == query.Now
                ? shown
                : TimeLanesLayout.Of(grouped, from, query.To, query.Now, clock.LocalTimeZone);

        return Task.FromResult(new ClusterTimelineDrawing
        {
            Window    = query.Window,
            Following = query.Following,
            To        = query.To,
            Filters   = query.Filters,
            Sort      = query.Sort,
            Read      = true,
            Since     = timeline.Since,
            Any       = query.Any || timeline.Entries.Count > 0,
            Written   = written,
            Listed    = listed,
            Places    = sameOrder ? previous!.Places : PlacesOf(listed),
            Grouped   = grouped,
            Lanes     = lanes,
            Selected  = query.Pick is { } at
                ? Picked(timeline, query, at) ?? query.Selected
                : query.Selected,
            Of        = key
        });
    }

    /// <summary>
    /// Resolves every row's display strings once: the local time, the localized kind
    /// words and the localized object caption.
    /// </summary>
    private TimelineRow[] Written(TimelineView timeline)
    {
        var format = text["Timeline_WhenFormat"].Value;
        var zone = clock.LocalTimeZone;

        // Kind labels are looked up once per kind for this call instead of once per row.
        var kinds = new Dictionary<TimelineEntryKind, string>();
        var rows = new TimelineRow[timeline.Entries.Count];
        var index = 0;
        foreach (var entry in timeline.Entries)
        {
            if (!kinds.TryGetValue(entry.Kind, out var kind))
            {
                kind = KindLabelOf(entry.Kind);
                kinds[entry.Kind] = kind;
            }

            rows[index++] = new TimelineRow
            {
                Entry  = entry,
                When   = TimeZoneInfo.ConvertTime(entry.Start, zone).ToString(format, CultureInfo.CurrentCulture),
                Kind   = kind,
                Object = text["Timeline_ObjectOf", entry.Resource.Kind, entry.Resource.Name].Value
            };
        }

        return rows;
    }

    /// <summary>
    /// The server order, re-sorted by the column asked for. The text columns sort on their
    /// display text; any other column sorts on the entry's start time.
    /// </summary>
    private static TimelineRow[] Ordered(TimelineRow[] rows, LayClusterTimeline query) =>
        TableOrder.Order(query.Sort, rows, (column, x, y) => column switch
        {
            "kind"    => string.Compare(x.Kind, y.Kind, StringComparison.CurrentCulture),
            "reason"  => string.Compare(x.Entry.Reason, y.Entry.Reason, StringComparison.CurrentCulture),
            "object"  => string.Compare(x.Object, y.Object, StringComparison.CurrentCulture),
            "message" => string.Compare(x.Entry.Message, y.Entry.Message, StringComparison.CurrentCulture),
            _         => x.Entry.Start.CompareTo(y.Entry.Start)
        }).ToArray();

    /// <summary>The zebra band of every row, keyed by <see cref="TimelineRow.Key"/>.</summary>
    private static FrozenDictionary<string, int> PlacesOf(TimelineRow[] rows)
    {
        var places = new Dictionary<string, int>(rows.Length, StringComparer.Ordinal);
        for (var i = 0; i < rows.Length; i++)
        {
            // TryAdd keeps the first position of a duplicated key, so later rows with that key
            // take the earlier row's place.
            places.TryAdd(rows[i].Key, i);
        }

        return places.ToFrozenDictionary(StringComparer.Ordinal);
    }

    /// <summary>
    /// Groups the timed entries into one lane per resource. An entry still open counts as
    /// lasting to the window's right-hand edge; the lanes with the latest activity come first,
    /// ties in the order their resources first appeared.
    /// </summary>
    private List<TimeLane> Grouped(TimelineView timeline, DateTimeOffset to)
    {
        var lanes = new Dictionary<TimelineResourceView, (List<TimeLaneItem> Items, DateTimeOffset Last, int Order)>();

        foreach (var entry in timeline.Entries)
        {
            // An open entry reaches the right-hand edge; a closed one without an End counts only
            // its Start.
            var until = entry.IsOpen ? to : entry.End ?? entry.Start;
            if (lanes.TryGetValue(entry.Resource, out var lane))
            {
                lane.Items.Add(ItemOf(entry));
                if (until > lane.Last)
                {
                    // The tuple is a value, so the raised Last must be written back into the
                    // dictionary; Items needs no write-back because the list is shared by
                    // reference.
                    lanes[entry.Resource] = lane with { Last = until };
                }
            }
            else
            {
                // Order is the lane count before insertion (0, 1, 2, …), recording first
                // appearance for the tie-break below.
                lanes[entry.Resource] = ([ItemOf(entry)], until, lanes.Count);
            }
        }

        return lanes
               .OrderByDescending(lane => lane.Value.Last)
               .ThenBy(lane => lane.Value.Order)
               .Select(lane => LaneOf(lane))
               .ToList();
    }

    /// <summary>
    /// The entry a picked marker names — the one behind the key itself when that entry is
    /// still in the timeline, otherwise the best one of the focused resource and, failing
    /// that, the best one at all.
    /// </summary>
    private static string? Picked(TimelineView timeline, LayClusterTimeline query, DateTimeOffset at)
    {
        TimelineEntryView? aimed = null;
        TimelineEntryView? hottest = null;

        foreach (var entry in timeline.Entries)
        {
            // An exact key match wins at once, before any nearer or terminated entry met later is
            // considered.
            if (query.PickKey is { } key && entry.Key == key)
            {
                return key;
            }

            if (entry.Resource == query.Focus && Nearer(entry, aimed, at))
            {
                aimed = entry;
            }

            if (Nearer(entry, hottest, at))
            {
                hottest = entry;
            }
        }

        // With no entry of the focused resource the best overall is used; with no entries at all
        // this is null, and the caller then keeps the current selection.
        return (aimed ?? hottest)?.Key;
    }

    /// <summary>
    /// Whether <paramref name="entry"/> should replace <paramref name="best"/>: a terminated
    /// container outweighs any other kind, and of equals the one closest to the anchor.
    /// </summary>
    private static bool Nearer(TimelineEntryView entry, TimelineEntryView? best, DateTimeOffset at)
    {
        if (best is null)
        {
            return true;
        }

        var terminated = entry.Kind == TimelineEntryKind.ContainerTerminated;
        // A terminated container at 10:05 beats a pending pod at 10:00 for an anchor of 10:00.
        // Between two of the same class the strict comparison keeps the earlier-seen entry on
        // equal distance.
        return terminated == (best.Kind == TimelineEntryKind.ContainerTerminated)
            ? (entry.Start - at).Duration() < (best.Start - at).Duration()
            : terminated;
    }

    /// <summary>One drawn piece of <paramref name="entry"/>.</summary>
    private static TimeLaneItem ItemOf(TimelineEntryView entry)
    {
        // Pending pods and node conditions are drawn as spans; every other kind as a point.
        var span = entry.Kind is TimelineEntryKind.PodPending or TimelineEntryKind.NodeCondition;

        return new TimeLaneItem
        {
            Key   = entry.Key,
            Start = entry.Start,
            End   = span ? entry.End : null,
            Open  = span && entry.IsOpen,
            Tone  = entry.Severity switch
            {
                TimelineSeverity.Error   => StatusTone.Danger,
                TimelineSeverity.Warning => StatusTone.Warning,
                _                        => StatusTone.Neutral
            },
            Label = entry.Reason,
            Count = entry.Count
        };
    }

    /// <summary>
    /// The localized name of an entry kind — the word the "Kind" column and the popup use.
    /// </summary>
    private string KindLabelOf(TimelineEntryKind kind) => kind switch
    {
        TimelineEntryKind.RolloutStarted    => text["Timeline_Kind_RolloutStarted"],
        TimelineEntryKind.RolloutCompleted  => text["Timeline_Kind_RolloutCompleted"],
        TimelineEntryKind.ContainerTerminated => text["Timeline_Kind_ContainerTerminated"],
        TimelineEntryKind.ContainerRestarted => text["Timeline_Kind_ContainerRestarted"],
        TimelineEntryKind.PodPending        => text["Timeline_Kind_PodPending"],
        TimelineEntryKind.PodCreated        => text["Timeline_Kind_PodCreated"],
        TimelineEntryKind.PodDeleted        => text["Timeline_Kind_PodDeleted"],
        TimelineEntryKind.Scaled            => text["Timeline_Kind_Scaled"],
        TimelineEntryKind.NodeCondition     => text["Timeline_Kind_NodeCondition"],
        TimelineEntryKind.JobFinished       => text["Timeline_Kind_JobFinished"],
        _                                   => text["Timeline_Kind_Event"]
    };

    private TimeLane LaneOf(KeyValuePair<TimelineResourceView, (List<TimeLaneItem> Items, DateTimeOffset Last, int Order)> lane)
    {
        // Resources outside a namespace are captioned by their kind alone.
        var caption = lane.Key.Namespace is { } ns
            ? text["Timeline_LaneCaption", lane.Key.Kind, ns].Value
            : lane.Key.Kind;

        return new TimeLane
        {
            Key     = $"{lane.Key.Kind}/{lane.Key.Namespace}/{lane.Key.Name}",
            Label   = lane.Key.Name,
            Caption = caption,
            Items   = lane.Value.Items
        };
    }
}
