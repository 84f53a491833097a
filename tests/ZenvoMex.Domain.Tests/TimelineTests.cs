/*
 * Tests how TimelineChanges.Record turns an old and a new observation into TimelineLog entries. An
 * event seen again updates its one entry. A pod's pending phase becomes a closed interval, and
 * each step in its restart count becomes an entry. A node condition becomes an interval that
 * RecordGone closes. A null old value means first sight, and the log's revision lets a caller read
 * only what changed after a point.
 */
using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Timeline;

namespace ZenvoMex.Domain.Tests;

public sealed class TimelineTests
{
    static readonly DateTimeOffset Noon = new(2026, 1, 1, 12, 0, 0, TimeSpan.Zero);

    [Fact]
    public void Changes_become_events_intervals_restarts_and_node_troubles()
    {
        var log = new TimelineLog();
        var regarding = TimelineResource.Of("Pod", "web", "p");
        var seen = new ObservedEvent { Uid = "e1", Type = "Warning", Reason = "BackOff", Regarding = regarding, First = Noon, Last = Noon, Message = "first" };
        // A null previous value records the event on first sight.
        TimelineChanges.Record(log, null, seen, Noon);
        // The later sighting updates count, end and message on the same entry instead of adding
        // one.
        TimelineChanges.Record(log, seen, seen with { Last = Noon.AddMinutes(5), Count = 3, Message = "again" }, Noon.AddMinutes(5));

        var pending = new ObservedPod { Namespace = "web", Name = "p", CreatedAt = Noon.AddHours(-1), Phase = "Pending", Containers = [new() { Name = "c" }] };
        // baseline marks a pod that already existed when watching began: no PodCreated entry, but
        // its pending interval starts at CreatedAt.
        TimelineChanges.Record(log, null, pending, Noon, baseline: true);
        var running = pending with { Phase = "Running", Containers = [new() { Name = "c", Restarts = 2 }] };
        // The restart count going from 0 to 2 gives two entries, numbered 1 and 2.
        TimelineChanges.Record(log, pending, running, Noon.AddMinutes(1));

        // The condition's Since is an hour after the recorded time; the interval starts at the
        // time of recording instead.
        var node = new ObservedNode { Name = "n1", Conditions = [new InspectedCondition { Type = "Ready", Status = "False", Since = Noon.AddHours(1) }] };
        TimelineChanges.Record(log, null, node, Noon.AddMinutes(2));
        // Taken before the node goes, so ChangedSince can be checked to return only the entry
        // RecordGone touches.
        var revision = log.Revision;
        TimelineChanges.RecordGone(log, node, Noon.AddMinutes(3));

        var entries = log.Entries;
        var @event = Assert.Single(entries, entry => entry.Kind == TimelineEntryKind.Event);
        Assert.Equal((3, Noon.AddMinutes(5), "again", TimelineSeverity.Warning), (@event.Count, @event.End, @event.Message, @event.Severity));
        Assert.DoesNotContain(entries, entry => entry.Kind == TimelineEntryKind.PodCreated);
        var interval = Assert.Single(entries, entry => entry.Kind == TimelineEntryKind.PodPending);
        Assert.Equal((Noon.AddHours(-1), Noon.AddMinutes(1)), (interval.Start, interval.End!.Value));
        Assert.Equal(["1", "2"], entries.Where(entry => entry.Kind == TimelineEntryKind.ContainerRestarted).Select(entry => entry.Message));
        var trouble = Assert.Single(entries, entry => entry.Kind == TimelineEntryKind.NodeCondition);
        // The node's interval ends when RecordGone runs, and Ready False counts as an error.
        Assert.Equal((Noon.AddMinutes(2), Noon.AddMinutes(3), TimelineSeverity.Error), (trouble.Start, trouble.End!.Value, trouble.Severity));
        Assert.Equal([trouble], log.ChangedSince(revision));
    }
}
