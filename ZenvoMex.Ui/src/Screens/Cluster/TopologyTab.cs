using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Recommendations;
using ZenvoMex.Contracts.Topology;
using ZenvoMex.Ui.Components.Topology;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Graphs;
using Microsoft.AspNetCore.Components;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// The cluster whose topology this is: its namespace and the readings of that
/// reading — each reading draws its own choice of namespace, and a change of
/// choice tells but never triggers the click that asks it. Every field is read
/// and changed on the Ui thread, and <see cref="Key"/> never changes after
/// construction — the readings are told apart from the outside by the cluster's
/// context and the namespace choice, both left on the tab.
/// </summary>
internal sealed class TopologyTab : ClusterTab
{
    /// <summary>
    /// What the screen or the picker's toggle asked this tab for — since a
    /// tab's readings land on it and never move, that is what it is about; the
    /// daemon may answer with the focus folded down to the resource that owns
    /// it, the way its priorities are sorted out.
    /// </summary>
    public TopologyResourceView? Focus { get; init; }

    /// <summary>
    /// The cluster and the focus the tab is for — the session's one per cluster
    /// while that cluster's focus is whole, the focus's own tab while something
    /// is picked.
    /// </summary>
    public override string Key
    {
        get
        {
            // Focus is copied once so the null check and the key are built from the same value.
            var focus = Focus;

            // With no focus the key is the fixed "topology", so every unfocused topology tab
            // shares one key.
            return focus is null
                ? "topology"
                : global::ZenvoMex.Domain.Sessions.TelnerixTab.OfTopology(
                    global::ZenvoMex.Domain.Topology.TopologyResource.Of(focus.Kind, focus.Namespace, focus.Name),
                    global::ZenvoMex.Domain.Topology.TopologyOptions.Default,
                    false).Key;
        }
    }

    public override string Icon => "toolwindow/hierarchy";

    /// <summary>Never failed, and the reading handed nothing to draw yet.</summary>
    public override bool AwaitsItsFirstReading => !_failed && Shown.Value.Graph is null;

    /// <summary>
    /// The current read failed — <see cref="Shown"/> settles on the reason,
    /// the way Podman's does. The reading keeps a failed read when it took it
    /// over a past one; a tab holding nothing (the window's very first) still
    /// surfaces.
    /// </summary>
    public void FailTheReading()
    {
        // Set before the redraw below, so the drawing it publishes already sees the failure and
        // AwaitsItsFirstReading is false.
        _failed = true;

        // Only the tab that opens the window redraws now; the others keep the flag until their
        // next draw.
        if (OpensTheWindow)
        {
            // An empty with-expression copies the drawing unchanged; because Shown compares by
            // reference, the copy still counts as new and triggers a repaint.
            Draw(static drawing => drawing with { });
        }
    }

    /// <summary>
    /// The drawing the canvas shows — rewritten here, from whichever thread the
    /// read, a draw, a view change or the ticker lands on, and shown or not.
    /// Every field lives in the one value the canvas draws, so nothing can be
    /// read half a change again — painting off a field the writer had not
    /// finished is a shape where the drawing was, and the right-hand pane
    /// hidden with what it pointed to; <see cref="Draw"/> says whether the
    /// ticker turns.
    /// </summary>
    public ClusterTopologyDrawing Latest => Volatile.Read(ref _latest);

    /// <summary>
    /// Says a new <see cref="ClusterTopologyDrawing"/>, from any thread; it
    /// is put on <see cref="Shown"/> only when the tab is on screen and the
    /// ticker turns on the frame after — two quick Instructions collapse
    /// into the one drawing they land in. A takeover is <see cref="Draw"/>'s:
    /// the reader re-reads the same value, the layout for its size cached.
    /// </summary>
    public void Draw(Func<ClusterTopologyDrawing, ClusterTopologyDrawing> change)
    {
        // Update may call change several times under contention, so change must not have side
        // effects.
        System.Collections.Immutable.ImmutableInterlocked.Update(ref _latest, change);

        // Off screen, only DrawDue is raised; ShowTheLatest publishes the drawing once the tab is
        // in view.
        if (InView)
        {
            // Re-reading Latest shows whatever is newest, including changes from other threads
            // since the update.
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
    /// every read is entered ("last" hands the values over the same way).
    /// </summary>
    private TopologyRead _read = new();

    /// <summary>
    /// Re-reads the topology, reporting <em>that</em> reading's number from any
    /// thread.
    /// </summary>
    public Func<CancellationToken, Task<long>>? Refresh { get; set; }

    /// <summary>Lays one drawing out, right there in the markup.</summary>
    public RenderFragment<ClusterTopologyDrawing>? Content { get; set; }

    /// <summary>
    /// The read the pier asked for — volatile, because it is handed between
    /// the read's tasks and the Ui thread that rewrites it.
    /// </summary>
    public TopologyRead Read => Volatile.Read(ref _read);

    /// <summary>The layout's orientation — the toolbar's only.</summary>
    public GraphDirection Direction { get; set; }

    /// <summary>The resource the detail pane talks about; null closes the pane.</summary>
    public string? Selected { get; set; }

    /// <summary>The quick search's text.</summary>
    public string? Search { get; set; }

    /// <summary>
    /// The toggles the topology is read with (defaults are the screen's).
    /// </summary>
    public TopologyOptions Options { get; set; } = new();

    /// <summary>
    /// The context the current read is of — readings from any thread, changed
    /// only from the Ui thread (the things that start one, and the broker).
    /// </summary>
    public string? ReadContext { get; set; }

    /// <summary>
    /// The namespace the current read is of; null is every namespace — the
    /// remembered choice, untouched throughout a cluster's visit.
    /// </summary>
    public string? ReadNamespace { get; set; }

    /// <summary>
    /// The current read's cancellation, cancelled when a newer request
    /// supersedes it — the broker's, on the Slow strand.
    /// </summary>
    public CancellationTokenSource? Reading { get; set; }

    /// <summary>When the current topology updated; null while it has not.</summary>
    public DateTimeOffset? ReadAt
    {
        get
        {
            // Zero means "never updated"; an actual tick-zero timestamp would read back as null.
            long utcTicks = Volatile.Read(ref _readAt);

            return utcTicks <= 0 ? null : new DateTimeOffset(utcTicks, TimeSpan.Zero);
        }
        // Stored as one long so a Volatile write keeps readers on other threads from seeing half a
        // value; only UTC survives.
        set => Volatile.Write(ref _readAt, value is { } at ? at.UtcTicks : 0);
    }

    /// <summary>
    /// One reading's number, the owning of each read — handed out
    /// from any thread, the way a search's or an elapsed timer's are.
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
    public bool Take(long reading, Func<TopologyRead, TopologyRead> taken)
    {
        // Update may retry, so took holds the outcome of the try that was stored.
        bool took = false;

        System.Collections.Immutable.ImmutableInterlocked.Update(
            ref _read,
            read =>
            {
                // With >=, a repeat delivery of the current reading still applies; only older
                // readings are rejected.
                took = reading >= read.Reading;

                // The reading number is stamped after taken, overriding any Reading that taken
                // set.
                return !took ? read : taken(read) with { Reading = reading };
            });

        // False: a newer reading already owns the read, and this batch has been discarded.
        return took;
    }

    /// <summary>
    /// Keeps what a reading brought while that reading is still the tab's latest: false, and
    /// nothing kept, once a newer reading has started.
    /// </summary>
    public Task<bool> KeepAsync(Func<TopologyRead, TopologyRead> kept)
    {
        bool took = false;
        System.Collections.Immutable.ImmutableInterlocked.Update(
            ref _read,
            read =>
            {
                var next = kept(read);
                took = next.Reading == Interlocked.Read(ref _readings);
                return took ? next : read;
            });
        return Task.FromResult(took);
    }

    /// <summary>
    /// Changes the current read in place, whatever reading it was taken under.
    /// </summary>
    public void Keep(Func<TopologyRead, TopologyRead> kept)
        => System.Collections.Immutable.ImmutableInterlocked.Update(ref _read, kept);

    /// <summary>
    /// What the current read brought, next to the resulting graph.
    /// </summary>
    internal sealed record TopologyRead
    {
        /// <summary>
        /// Null until a read has been taken.
        /// </summary>
        public TopologyView? Topology { get; init; }
        public ClusterAnalysisView? Analysis { get; init; }

        /// <summary>
        /// Utilisation as its own availability-tiered read —
        /// null when there is nothing to show it with (no metrics endpoint,
        /// or the namespace didn't answer).
        /// </summary>
        public ResourceUsageView? Usage { get; init; }

        /// <summary>
        /// Our recommendations, the report's own read — absent until
        /// they answer.
        /// </summary>
        public RecommendationsView? Recommendations { get; init; }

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
    /// <see cref="ImmutableInterlocked.Update{T}"/> from any thread (a read,
    /// a draw, the ticker …), so every single change is made over the latest
    /// of them; read with <see cref="Volatile.Read{T}"/>.
    /// </summary>
    private ClusterTopologyDrawing _latest = ClusterTopologyDrawing.Before(new TopologyOptions(), default);

    /// <summary>
    /// What the tab draws — swapped from the Ui thread only, while on screen.
    /// </summary>
    public ObservedState<ClusterTopologyDrawing> Shown { get; } = new(
        ClusterTopologyDrawing.Before(new TopologyOptions(), default),
        ReferenceEqualityComparer.Instance);

    /// <summary>The ticker turns over — set only from the Ui thread.</summary>
    public ObservedState<long> Ticks { get; } = new(0);

    /// <summary>
    /// When the current topology last updated, as UTC ticks; zero while it has not.
    /// </summary>
    private long _readAt;
}
