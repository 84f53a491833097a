using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Timeline;
using ZenvoMex.Ui.Components.Timeline;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Tables;
using Microsoft.AspNetCore.Components;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// The timeline picker's own tab: the cluster's past unfolding, big and
/// rendered through the same timeline canvas the drawer uses, with the
/// resource picker, the events pulse and the tick buttons above it. Every
/// field is read and changed on the Ui thread, and <see cref="Key"/> never
/// changes after construction — Topology's tabs follow the same rule.
/// </summary>
internal sealed class TimelineTab : ClusterTab
{
    /// <summary>
    /// What the picker opened it on; null is the whole cluster's unfolding,
    /// folded down to the owning of what changed.
    /// </summary>
    public TimelineResourceView? Focus { get; init; }

    /// <summary>
    /// The tab's identity — though nothing finds a timeline tab by it (the
    /// picker opens a fresh one, because the focus and the window said in it
    /// belong to this tab and no other).
    /// </summary>
    public override string Key => global::ZenvoMex.Domain.Sessions.TimelineSessionTab.KeyOf(
        Focus is null ? null : global::ZenvoMex.Domain.Timeline.TimelineResource.Of(Focus.Kind, Focus.Namespace, Focus.Name));

    public override string Icon => "general/history";

    /// <summary>Never failed, and the reading handed nothing to draw yet.</summary>
    public override bool AwaitsItsFirstReading =>
        !_failed && Shown.Value is not { Read: true, Lanes: not null };

    /// <summary>
    /// The current read failed — <see cref="Shown"/> settles on the reason, the
    /// way Podman's does. The reading keeps a failed read when it took it over a
    /// past one; a tab holding nothing (the window's very first) still surfaces.
    /// </summary>
    public void FailTheReading()
    {
        // Set before the redraw below, so the drawing that redraw publishes already has
        // AwaitsItsFirstReading false and can show the reason.
        _failed = true;

        // Only the tab that opens the window repaints here; any other tab keeps the flag and picks
        // it up at its next draw.
        if (OpensTheWindow)
        {
            // An empty with-expression makes a new instance with equal fields; Shown compares by
            // reference, so the new copy still counts as a change and the tab repaints with the
            // failure.
            Draw(static drawing => drawing with { });
        }
    }

    /// <summary>
    /// The drawing the canvas shows — rewritten here, from whichever thread the
    /// read, a pan, a tick or the picker lands on, and showed or not. Every
    /// field lives in the one value the canvas draws, so nothing can be read
    /// half a change again; <see cref="Draw"/> says whether the ticker turns.
    /// </summary>
    public ClusterTimelineDrawing Latest => Volatile.Read(ref _latest);

    /// <summary>
    /// Says a new <see cref="ClusterTimelineDrawing"/>, from any thread; it is
    /// put on <see cref="Shown"/> only when the tab is on screen and the ticker
    /// turns on the frame after — two quick parts of one pan collapse into the
    /// one drawing they land in.
    /// </summary>
    public void Draw(Func<ClusterTimelineDrawing, ClusterTimelineDrawing> change)
    {
        // ImmutableInterlocked.Update reruns change whenever another thread swapped _latest in
        // between, so change must be free of side effects and may be called more than once.
        System.Collections.Immutable.ImmutableInterlocked.Update(ref _latest, change);

        // Off screen nothing touches Shown; DrawDue records the miss so ShowTheLatest can publish
        // it when the tab comes back.
        if (InView)
        {
            // Latest is read again rather than taking Update's result, so a change from another
            // thread that landed in between is shown too.
            Shown.Set(Latest);
        }
        else
        {
            DrawDue = true;
        }
    }

    /// <summary>
    /// The tab opened on the window — any change the ticker ignored while it
    /// was away lands now.
    /// </summary>
    public void ShowTheLatest() => Shown.Set(Latest);

    /// <summary>
    /// The current read — rewritten from the Ui thread only, the count where
    /// every read is entered.
    /// </summary>
    private TimelineRead _read = new();

    /// <summary>
    /// Re-reads the cluster, reporting <em>that</em> reading's number from any
    /// thread — the tab's window steps and reads, so the broker owns those.
    /// </summary>
    public Func<CancellationToken, Task<long>>? Refresh { get; set; }

    /// <summary>Lays one drawing out for the given width, right there in the markup.</summary>
    public RenderFragment<ClusterTimelineDrawing>? Content { get; set; }

    /// <summary>
    /// The read the pier asked for — volatile, because it is handed between the
    /// read's tasks and the Ui thread that rewrites it.
    /// </summary>
    public TimelineRead Read => Volatile.Read(ref _read);

    /// <summary>The span of the window drawn — it steps from the toolbar.</summary>
    public UsageWindow Window { get; set; }

    /// <summary>
    /// The instant cast forward from, to the active cluster's clock — null is
    /// the clock itself, handed straight over.
    /// </summary>
    public DateTimeOffset? End { get; set; }

    /// <summary>
    /// The resource drawn — null is the whole cluster's unfolding.
    /// </summary>
    public string? Selected { get; set; }

    /// <summary>
    /// The minute a pan asked for, kept until the read that pans the window
    /// there is taken over a read of another span — null is no pan in flight.
    /// </summary>
    public DateTimeOffset? Pick { get; set; }

    /// <summary>
    /// What the <see cref="Pick"/> was checked to sit on — the drawer's key
    /// except that it never turns: the pan takes the span and so keeps it.
    /// </summary>
    public string? PickKey { get; set; }

    /// <summary>
    /// The context the current read is of — readings from any thread, changed
    /// only from the Ui thread (the tab's window steps and its reads, on the
    /// Slow strand).
    /// </summary>
    public string? ReadContext { get; set; }

    /// <summary>The namespace the current read is of; null is every namespace.</summary>
    public string? ReadNamespace { get; set; }

    /// <summary>
    /// The current read's cancellation, cancelled when a newer request
    /// supersedes it — the broker's, on the Slow strand.
    /// </summary>
    public CancellationTokenSource? Reading { get; set; }

    /// <summary>When the current timeline last updated; null while it has not.</summary>
    public DateTimeOffset? ReadAt
    {
        get
        {
            // Zero stands for "never updated", so a stored DateTimeOffset at tick zero would read
            // back as null.
            long utcTicks = Volatile.Read(ref _readAt);

            // Ticks are kept as UTC with a zero offset; the original offset of the value that was
            // set is not kept.
            return utcTicks <= 0 ? null : new DateTimeOffset(utcTicks, TimeSpan.Zero);
        }
        // A long is stored so one Volatile write covers the whole value; a DateTimeOffset field
        // could be torn when read from another thread.
        set => Volatile.Write(ref _readAt, value is { } at ? at.UtcTicks : 0);
    }

    /// <summary>
    /// One reading's number, the owning of each read — handed out from any
    /// thread, the way a search's or an elapsed timer's are.
    /// </summary>
    public long NextReading() => Interlocked.Increment(ref _readings);

    /// <summary>
    /// One publishing's number — the drawing's numbering, apart from
    /// <see cref="NextReading"/>'s so a drawing never answers to a read.
    /// </summary>
    public long NextDrawing() => Interlocked.Increment(ref _drawings);

    /// <summary>
    /// Records the reading the batch delivered — true when that reading was
    /// taken over (now or while it was in flight) and <paramref name="taken"/>
    /// applied to the state it handed over.
    /// </summary>
    public bool Take(long reading, Func<TimelineRead, TimelineRead> taken)
    {
        // Update can retry, so took reflects only the last try, the one that was stored.
        bool took = false;

        System.Collections.Immutable.ImmutableInterlocked.Update(
            ref _read,
            read =>
            {
                // The test is >=, not >, so a reading equal to the stored number (the same reading
                // delivering again) still applies.
                took = reading >= read.Reading;

                // Stamping Reading after taken runs means taken cannot set the number itself; a
                // stale reading leaves the record as it is.
                return !took ? read : taken(read) with { Reading = reading };
            });

        // False means a newer reading had already been taken and this batch is dropped.
        return took;
    }

    /// <summary>The selectable resources and the arrow keys' order.</summary>
    public TimelineFilters Filters { get; set; } = new();

    /// <summary>
    /// Whether the window is glued to the present when it steps — a window
    /// cast forward, or one the view picked itself, is not.
    /// </summary>
    public bool Following { get; set; } = true;

    /// <summary>
    /// The order the contributors table sorts by —
    /// <see cref="ClusterTimelineDrawing.TheFirstSort"/> until the user picks another.
    /// </summary>
    public TableSort Sort { get; set; } = ClusterTimelineDrawing.TheFirstSort;

    /// <summary>
    /// What the current read brought — rewritten from the Ui thread as a whole
    /// record, the window's own read never staying behind the timeline's.
    /// </summary>
    internal sealed record TimelineRead
    {
        /// <summary>
        /// Null until some read has been taken.
        /// </summary>
        public TimelineView? Timeline { get; init; }

        /// <summary>Any history behind the timeline at all.</summary>
        public bool Any { get; init; }

        /// <summary>The window's far end — the last instant bucketed.</summary>
        public DateTimeOffset To { get; init; }

        /// <summary>The cluster clock the read was measured against.</summary>
        public DateTimeOffset Now { get; init; }

        /// <summary>
        /// The number the read ran under — a take supersedes the reads before
        /// it, never the other way round.
        /// </summary>
        public long Reading { get; init; }
    }

    /// <summary>The current read failed — <see cref="Shown"/> settles on the reason.</summary>
    private volatile bool _failed;

    /// <summary>Readings number themselves from here — first one 1.</summary>
    private long _readings;

    /// <summary>Publishings number themselves from here — first one 1.</summary>
    private long _drawings;

    /// <summary>
    /// The drawing the canvas shows — rewritten through
    /// <see cref="ImmutableInterlocked.Update{T}"/> from any thread, so every
    /// single change is made over the latest of them; read with
    /// <see cref="Volatile.Read{T}"/>.
    /// </summary>
    private ClusterTimelineDrawing _latest = ClusterTimelineDrawing.Before(
        UsageWindow.OneHour,
        following: true,
        default,
        new TimelineFilters(),
        ClusterTimelineDrawing.TheFirstSort);

    /// <summary>
    /// What the tab draws — swapped from the Ui thread only, while on screen.
    /// </summary>
    public ObservedState<ClusterTimelineDrawing> Shown { get; } = new(
        ClusterTimelineDrawing.Before(
            UsageWindow.OneHour,
            following: true,
            default,
            new TimelineFilters(),
            ClusterTimelineDrawing.TheFirstSort),
        ReferenceEqualityComparer.Instance);

    /// <summary>The ticker turns over — set only from the Ui thread.</summary>
    public ObservedState<long> Ticks { get; } = new(0);

    /// <summary>
    /// When the current timeline last updated, as UTC ticks; zero while it has not.
    /// </summary>
    private long _readAt;
}
