using System.Globalization;
using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Domain.Timeline;

/// <summary>
/// The transition rules behind the recorder. Each method states what one observation *means* as
/// timeline entries, and nothing else: which log it lands in is the caller's concern.
///
/// The rules can be read in one place, and the entry builders are shared with
/// <see cref="TimelineDerivation"/>, so both producers speak the identical vocabulary.
/// </summary>
public static class TimelineChanges
{
    private const string Pending = "Pending";
    private const string Scaled = "Scaled";
    private const string Restarted = "Restarted";

    /// <summary>Records what changed between two observations.</summary>
    /// <param name="baseline">Watch history exists the instant a watch is started and says nothing about
    /// what happened before it: at baseline a pod seen for the first time is not recorded as created
    /// now, and a workload seen for the first time does not claim a rollout began the moment the app
    /// opened.</param>
    public static void Record(
        TimelineLog log, ObservedState? before, ObservedState after, DateTimeOffset at,
        bool baseline = false)
    {
        ArgumentNullException.ThrowIfNull(log);
        ArgumentNullException.ThrowIfNull(after);

        switch (after)
        {
            // An event carries its own key, first and last sighting and count, so it needs no
            // comparison with the earlier observation.
            case ObservedEvent incoming:
                log.Add(EntryOf(incoming));
                break;
            case ObservedPod pod:
                RecordPod(log, before as ObservedPod, pod, at, baseline);
                break;
            case ObservedWorkload workload:
                RecordWorkload(log, before as ObservedWorkload, workload, at, baseline);
                break;
            case ObservedAutoscaler autoscaler:
                RecordAutoscaler(log, before as ObservedAutoscaler, autoscaler, at);
                break;
            // A node is judged against what the log has open, not against its earlier observation,
            // so the earlier state is not passed on.
            case ObservedNode node:
                RecordNode(log, node, at);
                break;
        }
    }

    /// <summary>Records what deleting it means: a pod vanishes, and with it whatever pending episode
    /// it had open, and its deletion is recorded as an instant. A node's open conditions end.</summary>
    public static void RecordGone(TimelineLog log, ObservedState before, DateTimeOffset at)
    {
        ArgumentNullException.ThrowIfNull(log);
        ArgumentNullException.ThrowIfNull(before);

        if (before is ObservedNode node)
        {
            // Not a new fact about the node — it is removed from the cluster, which is neither
            // "Ready" nor "not Ready" — but it *is* the reason its conditions stopped being
            // evidence, and leaving these open would keep claiming otherwise.
            foreach (var condition in node.Conditions)
            {
                // Closing a condition that was never opened is expected here, because only
                // troubled conditions are ever opened.
                log.Close(node.Resource, TimelineEntryKind.NodeCondition, condition.Type, at);
            }
        }
        else if (before is ObservedPod pod)
        {
            // The pending episode ends at the deletion; if it stayed open, a deleted pod would be
            // drawn as pending forever.
            log.Close(pod.Resource, TimelineEntryKind.PodPending, Pending, at);
            log.Add(new TimelineEntry
            {
                Key = TimelineEntry.KeyOf(TimelineEntryKind.PodDeleted, pod.Resource, at),
                Start = at,
                Resource = pod.Resource,
                Workload = pod.Workload,
                Kind = TimelineEntryKind.PodDeleted,
                Severity = TimelineSeverity.Normal,
                Reason = "Deleted"
            });
        }
    }

    /// <summary>Whether a node condition says something is wrong right now.</summary>
    internal static bool IsTrouble(InspectedCondition condition)
    {
        // Ready not holding is trouble; a pressure condition is trouble when it holds.
        return condition.Type == "Ready"
            ? !condition.Holds
            : NodeInspection.Pressures.Contains(condition.Type) && condition.Holds;
    }

    /// <summary>The timeline form of a node trouble, at its reported start.</summary>
    internal static TimelineEntry NodeConditionOf(
        TimelineResource node, InspectedCondition condition, DateTimeOffset start) => new()
        {
            Key = TimelineEntry.KeyOf(TimelineEntryKind.NodeCondition, node, start, condition.Type),
            Start = start,
            Resource = node,
            Kind = TimelineEntryKind.NodeCondition,

            // A node that is not Ready is an error; a pressure condition is a warning.
            Severity = condition.Type == "Ready" ? TimelineSeverity.Error : TimelineSeverity.Warning,

            Reason = condition.Type,
            Message = string.Join(": ",
                new[] { condition.Reason, condition.Message }.Where(p => !string.IsNullOrWhiteSpace(p)))
        };

    /// <summary>The timeline form of a terminated container. A clean exit is normal; everything else
    /// is a fact worth keeping no matter how uninteresting its reason sounds (OOMKilled, Error,
    /// StartError, ContainerCannotRun, …).</summary>
    internal static TimelineEntry TerminationOf(
        TimelineResource pod, WorkloadReference? workload, string container,
        ContainerEnd end, DateTimeOffset at) => new()
        {
            Key = TimelineEntry.KeyOf(TimelineEntryKind.ContainerTerminated, pod, at, container),
            Start = at,
            Resource = pod,
            Workload = workload,
            Kind = TimelineEntryKind.ContainerTerminated,
            Severity = end.ExitCode == 0 && end.Reason is null or "Completed"
                ? TimelineSeverity.Normal
                : TimelineSeverity.Error,
            Reason = end.Reason ?? "Terminated",
            Message = end.ExitCode.ToString(CultureInfo.InvariantCulture)
        };

    /// <summary>The timeline form of a rollout boundary: started or completed, keyed on the workload's
    /// uid and revision. Revision numbers repeat across a fleet and uids exist to say *this* one.</summary>
    internal static TimelineEntry RolloutOf(
        TimelineEntryKind kind, TimelineResource workload, WorkloadReference reference,
        string uid, string revision, DateTimeOffset at) => new()
        {
            Key = TimelineEntry.KeyOf(kind, workload, uid, revision),
            Start = at,
            Resource = workload,
            Workload = reference,
            Kind = kind,
            Severity = TimelineSeverity.Normal,
            Reason = kind == TimelineEntryKind.RolloutStarted ? "RolloutStarted" : "RolloutCompleted",
            Message = revision
        };

    /// <summary>
    /// End stays null when the event was seen only once, so a single event reads as an instant and
    /// not as a zero-length span. A reported count of 0 or less is recorded as 1.
    /// </summary>
    private static TimelineEntry EntryOf(ObservedEvent @event) => new()
    {
        Key = @event.Key,
        Start = @event.First,
        End = @event.Last > @event.First ? @event.Last : null,
        Resource = @event.Regarding,
        Workload = @event.Workload,
        Kind = TimelineEntryKind.Event,
        Severity = @event.Type == "Warning" ? TimelineSeverity.Warning : TimelineSeverity.Normal,
        Reason = @event.Reason,
        Message = @event.Message,
        Count = Math.Max(1, @event.Count)
    };

    private static void RecordPod(
        TimelineLog log, ObservedPod? before, ObservedPod after, DateTimeOffset at, bool baseline)
    {
        var resource = after.Resource;

        // Worth knowing *when*, but existing is not something that happens now: at baseline a pod
        // that already exists is not recorded as created.
        if (before is null && !baseline)
        {
            log.Add(new TimelineEntry
            {
                Key = TimelineEntry.KeyOf(TimelineEntryKind.PodCreated, resource, after.CreatedAt),
                Start = after.CreatedAt,
                Resource = resource,
                Workload = after.Workload,
                Kind = TimelineEntryKind.PodCreated,
                Severity = TimelineSeverity.Normal,
                Reason = "Created"
            });
        }

        // Pending is a continuous state, not an instant. A pod first seen pending has been pending
        // since it was created; a pod seen before became pending now.
        var pending = after.Phase == "Pending";
        // The IsOpen check stops a second Pending entry being opened when the pod was already
        // pending in an episode the log still holds, for example one carried over from before the
        // watch began.
        if (pending && before?.Phase != "Pending" && !log.IsOpen(resource, TimelineEntryKind.PodPending, Pending))
        {
            // Using the creation time keeps a pod that has been stuck for a day from looking newly
            // stuck. For a pod seen before, its move into Pending is only known as of this
            // observation.
            var since = before is null ? after.CreatedAt : at;
            log.Add(new TimelineEntry
            {
                Key = TimelineEntry.KeyOf(TimelineEntryKind.PodPending, resource, since),
                Start = since,
                Resource = resource,
                Workload = after.Workload,
                Kind = TimelineEntryKind.PodPending,
                Severity = TimelineSeverity.Warning,
                Reason = Pending
            });
        }
        else if (!pending)
        {
            // Runs on every observation that is not pending. A close with nothing open should
            // change nothing.
            log.Close(resource, TimelineEntryKind.PodPending, Pending, at);
        }

        foreach (var container in after.Containers)
        {
            // Containers are matched by name. A container with no earlier match counts as new, so
            // no restarts are recorded for it.
            var earlier = before?.Containers.FirstOrDefault(each => each.Name == container.Name);

            // Restarts are only counted against an earlier observation of the same container: a
            // count seen for the first time says nothing about when those restarts happened.
            if (earlier is not null)
            {
                // There is one entry per restart number. If the earlier count was 2 and the count
                // is now 5, restarts #3, #4 and #5 are recorded. A count that went down adds
                // nothing.
                for (var count = earlier.Restarts + 1; count <= container.Restarts; count++)
                {
                    log.Add(new TimelineEntry
                    {
                        Key = TimelineEntry.KeyOf(
                            TimelineEntryKind.ContainerRestarted, resource, at,
                            container.Name + "#" + count.ToString(CultureInfo.InvariantCulture)),
                        Start = at,
                        Resource = resource,
                        Workload = after.Workload,
                        Kind = TimelineEntryKind.ContainerRestarted,
                        Severity = TimelineSeverity.Warning,
                        Reason = Restarted,
                        Message = count.ToString(CultureInfo.InvariantCulture)
                    });
                }
            }

            // A termination is recorded at the time the kubelet reported it, whenever that differs
            // from the one the earlier observation carried. The key carries the reported time, so
            // repeats land on the same entry.
            if (container.LastEnd is { } end && end.At is { } reported
                && reported != earlier?.LastEnd?.At)
            {
                log.Add(TerminationOf(resource, after.Workload, container.Name, end, reported));
            }
        }
    }

    private static void RecordWorkload(
        TimelineLog log, ObservedWorkload? before, ObservedWorkload after, DateTimeOffset at,
        bool baseline)
    {
        // The first observation of a workload is a fact about what already exists, not something
        // that happened. At baseline every existing workload would otherwise claim a rollout begins
        // the moment you open the app.
        if ((before is not null || !baseline) && after.Revision is { } revision)
        {
            // With no earlier observation outside baseline, the revision counts as a rollout
            // start.
            if (before?.Revision != revision)
            {
                log.Add(RolloutOf(
                    TimelineEntryKind.RolloutStarted, after.Resource, after.Reference, after.Uid,
                    revision, at));
            }

            // Completion is recorded when it is first seen for a revision.
            if (after.Complete && (before is null || !before.Complete || before.Revision != revision))
            {
                log.Add(RolloutOf(
                    TimelineEntryKind.RolloutCompleted, after.Resource, after.Reference, after.Uid,
                    revision, at));
            }
        }

        // Only a change between two known desired counts counts as scaling. A workload seen for
        // the first time, or one with no desired count, adds nothing.
        if (before?.Desired is { } from && after.Desired is { } to && from != to)
        {
            log.Add(ScaleOf(after.Resource, after.Reference, from, to, at));
        }
    }

    private static void RecordAutoscaler(
        TimelineLog log, ObservedAutoscaler? before, ObservedAutoscaler after, DateTimeOffset at)
    {
        // What lands here is the autoscaler's decision itself, keyed on the autoscaler and
        // attributed to the workload it targets, so it stays distinct from the workload's own
        // scale entry.
        if (before is not null && before.Desired != after.Desired)
        {
            log.Add(ScaleOf(after.Resource, after.Target, before.Desired, after.Desired, at));
        }
    }

    private static void RecordNode(TimelineLog log, ObservedNode after, DateTimeOffset at)
    {
        var resource = after.Resource;

        foreach (var condition in after.Conditions)
        {
            // The log decides here instead of the earlier observation, so a trouble already opened
            // by TimelineDerivation is not opened twice.
            var open = log.IsOpen(resource, TimelineEntryKind.NodeCondition, condition.Type);

            if (IsTrouble(condition) && !open)
            {
                log.Add(NodeConditionOf(resource, condition, TransitionOf(condition, at)));
            }
            else if (!IsTrouble(condition) && open)
            {
                // Over, at the condition's reported transition.
                log.Close(resource, TimelineEntryKind.NodeCondition, condition.Type, TransitionOf(condition, at));
            }
        }
    }

    /// <summary>Where a reported transition can be placed. A transition newer than the observation
    /// means clock skew, so the observation time is used instead.</summary>
    private static DateTimeOffset TransitionOf(InspectedCondition condition, DateTimeOffset at) =>
        condition.Since is { } reported && reported <= at ? reported : at;

    /// <summary>The timeline form of a scaling decision — from any source. A sawtooth (2→3→2→3) is
    /// the thing this line exists to make visible.</summary>
    private static TimelineEntry ScaleOf(
        TimelineResource resource, WorkloadReference? workload, int from, int to, DateTimeOffset at) => new()
    {
        Key = TimelineEntry.KeyOf(
            TimelineEntryKind.Scaled, resource, at, string.Create(CultureInfo.InvariantCulture, $"{from}->{to}")),
        Start = at,
        Resource = resource,
        Workload = workload,
        Kind = TimelineEntryKind.Scaled,
        Severity = TimelineSeverity.Normal,
        Reason = Scaled,
        Message = string.Create(CultureInfo.InvariantCulture, $"{from} → {to}")
    };
}
