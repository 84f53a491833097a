using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Domain.Timeline;
using k8s.Models;
using System.Globalization;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>
/// Turns raw Kubernetes objects into the domain's observed state. Every reference, uid and
/// instant is taken verbatim from the API object — nothing is re-derived — so a change and
/// its revisit agree regardless of which machine derived them.
/// </summary>
internal static class ObservedStates
{
    private const string Revision = RolloutHistory.TheRevision;
    private const string ThePodTemplateHash = "pod-template-hash";
    private const string Available = "Available";

    /// <summary>
    /// Containers with no reported status contribute nothing, so a freshly scheduled pod has an
    /// empty container list rather than placeholder entries.
    /// </summary>
    public static ObservedState Of(V1Pod pod)
    {
        var containers = new List<ObservedContainer>();
        // The current termination wins over the previous one, so a container that is terminated
        // right now reports that end, not the one before its last restart.
        containers.AddRange(pod.Status?.ContainerStatuses?.Select(status => new ObservedContainer
        {
            Name = status.Name,
            Restarts = status.RestartCount,
            LastEnd = (status.State?.Terminated ?? status.LastState?.Terminated) is { } end
                ? new ContainerEnd { Reason = end.Reason, ExitCode = end.ExitCode, At = InstantOf(end.FinishedAt) }
                : null,
        }) ?? []);

        return new ObservedPod
        {
            Namespace = pod.Metadata.NamespaceProperty!,
            Name = pod.Metadata.Name!,
            CreatedAt = InstantOf(pod.Metadata.CreationTimestamp) ?? DateTimeOffset.UnixEpoch,
            Phase = pod.Status?.Phase ?? "Pending",
            Workload = WorkloadOf(pod.Metadata),
            Containers = containers,
        };
    }

    public static ObservedState Of(V1Deployment deployment)
    {
        // An unset replica count defaults to 1, and every completeness check below compares
        // against this same value.
        var desired = deployment.Spec?.Replicas ?? 1;
        var status = deployment.Status;
        return new ObservedWorkload
        {
            Kind = "Deployment",
            Namespace = deployment.Metadata.NamespaceProperty!,
            Name = deployment.Metadata.Name!,
            Uid = deployment.Metadata.Uid!,
            // The revision label copied onto the new ReplicaSet tells apart two rollouts of the
            // same image. Without it, rolling back to the same tag would collapse the two
            // identities and the rollback would be indistinguishable from the original change.
            Revision = deployment.Metadata.Annotations is not null
                       && deployment.Metadata.Annotations.TryGetValue(Revision, out var recorded)
                ? recorded
                : null,
            Desired = desired,
            // `observedGeneration` is what makes "caught up" honest: without it, the status
            // fields describe the previous spec while the new rollout is still in flight.
            Complete = status is not null
                       && status.ObservedGeneration >= deployment.Metadata.Generation
                       && (status.UpdatedReplicas ?? 0) == desired
                       && (status.AvailableReplicas ?? 0) == desired
                       && (status.Replicas ?? 0) == desired
                       && status.Conditions?.Any(condition =>
                           condition.Type == Available && condition.Status == "True") == true,
        };
    }

    public static ObservedState Of(V1StatefulSet statefulSet)
    {
        var desired = statefulSet.Spec?.Replicas ?? 1;
        var status = statefulSet.Status;
        return new ObservedWorkload
        {
            Kind = "StatefulSet",
            Namespace = statefulSet.Metadata.NamespaceProperty!,
            Name = statefulSet.Metadata.Name!,
            Uid = statefulSet.Metadata.Uid!,
            Revision = status?.UpdateRevision,
            Desired = desired,
            Complete = status is not null
                       && status.ObservedGeneration >= statefulSet.Metadata.Generation
                       && (status.UpdatedReplicas ?? 0) == desired
                       && (status.AvailableReplicas ?? 0) == desired
                       && status.CurrentRevision == status.UpdateRevision,
        };
    }

    /// <summary>
    /// Desired stays unset here; completeness compares against the status's own
    /// desiredNumberScheduled instead.
    /// </summary>
    public static ObservedState Of(V1DaemonSet daemonSet)
    {
        var status = daemonSet.Status;
        return new ObservedWorkload
        {
            Kind = "DaemonSet",
            Namespace = daemonSet.Metadata.NamespaceProperty!,
            Name = daemonSet.Metadata.Name!,
            Uid = daemonSet.Metadata.Uid!,
            // A DaemonSet's rollout is identified by its generation.
            Revision = daemonSet.Metadata.Generation?.ToString(CultureInfo.InvariantCulture),
            Complete = status is not null
                       && status.ObservedGeneration >= daemonSet.Metadata.Generation
                       && (status.UpdatedNumberScheduled ?? 0) == status.DesiredNumberScheduled
                       && (status.NumberAvailable ?? 0) == status.DesiredNumberScheduled,
        };
    }

    public static ObservedState Of(V2HorizontalPodAutoscaler autoscaler)
    {
        return new ObservedAutoscaler
        {
            Namespace = autoscaler.Metadata.NamespaceProperty!,
            Name = autoscaler.Metadata.Name!,
            Desired = autoscaler.Status?.DesiredReplicas ?? 0,
            Target = autoscaler.Spec?.ScaleTargetRef is { Kind: not null, Name: not null } target
                ? new WorkloadReference
                {
                    Kind = target.Kind,
                    Namespace = autoscaler.Metadata.NamespaceProperty,
                    Name = target.Name,
                }
                : null,
        };
    }

    public static ObservedState Of(V1Node node)
    {
        return new ObservedNode
        {
            Name = node.Metadata.Name!,
            Conditions = (node.Status?.Conditions ?? [])
                .Select(condition => new InspectedCondition
                {
                    Type = condition.Type!,
                    Status = condition.Status!,
                    Reason = condition.Reason,
                    Message = condition.Message,
                    Since = InstantOf(condition.LastTransitionTime),
                })
                .ToArray(),
        };
    }

    /// <summary>
    /// An event without a uid has no identity to merge revisits on, so it yields null and the
    /// caller must skip it.
    /// </summary>
    public static ObservedState? Of(Eventsv1Event @event)
    {
        if (@event.Metadata?.Uid is not { } uid)
            return null;

        // First seen is, in order: the deprecated first timestamp, the event time, the creation
        // time, and finally the Unix epoch.
        var first = InstantOf(@event.DeprecatedFirstTimestamp)
                    ?? InstantOf(@event.EventTime)
                    ?? InstantOf(@event.Metadata.CreationTimestamp)
                    ?? DateTimeOffset.UnixEpoch;

        // A series' last observation is preferred over the deprecated last timestamp; with
        // neither, the event is treated as a single instant.
        var last = InstantOf(@event.Series?.LastObservedTime)
                   ?? InstantOf(@event.DeprecatedLastTimestamp)
                   ?? first;

        // Last is clamped so it is never earlier than First; for example, first 10:00 and last
        // 09:59 gives last 10:00.
        return new ObservedEvent
        {
            Uid = uid,
            Type = @event.Type ?? string.Empty,
            Reason = @event.Reason ?? string.Empty,
            Message = @event.Note ?? string.Empty,
            Count = @event.Series?.Count ?? @event.DeprecatedCount ?? 1,
            Regarding = ResourceOf(@event.Regarding, @event.Metadata.NamespaceProperty),
            First = first,
            Last = last < first ? first : last,
        };
    }

    /// <summary>
    /// Same shape as the events.k8s.io mapping, except the legacy fields come first here:
    /// lastTimestamp is tried before the series, and count before the series count.
    /// </summary>
    public static ObservedState? Of(Corev1Event @event)
    {
        if (@event.Metadata?.Uid is not { } uid)
            return null;

        var first = InstantOf(@event.FirstTimestamp)
                    ?? InstantOf(@event.EventTime)
                    ?? InstantOf(@event.Metadata.CreationTimestamp)
                    ?? DateTimeOffset.UnixEpoch;

        var last = InstantOf(@event.LastTimestamp)
                   ?? InstantOf(@event.Series?.LastObservedTime)
                   ?? first;

        return new ObservedEvent
        {
            Uid = uid,
            Type = @event.Type ?? string.Empty,
            Reason = @event.Reason ?? string.Empty,
            Message = @event.Message ?? string.Empty,
            Count = @event.Count ?? @event.Series?.Count ?? 1,
            Regarding = ResourceOf(@event.InvolvedObject, @event.Metadata.NamespaceProperty),
            First = first,
            Last = last < first ? first : last,
        };
    }

    private static WorkloadReference? WorkloadOf(V1ObjectMeta metadata)
    {
        // The controlling owner is preferred; without one, the first listed owner stands in.
        var owner = metadata.OwnerReferences?.FirstOrDefault(reference => reference.Controller == true)
                    ?? metadata.OwnerReferences?.FirstOrDefault();
        if (owner is null)
            return null;

        // A Deployment owns its pods through a ReplicaSet, and the claiming relation the
        // headroom derivation asserts is Deployment → pod. Naming the pod's direct owner
        // would make every claim on HPA scaling up into a refusal quoted to the operator.
        // The ReplicaSet is named after its Deployment with the pod-template-hash label as a
        // suffix, so stripping that suffix names the Deployment that serves the pod.
        if (owner.Kind == "ReplicaSet"
            && metadata.Labels is not null
            && metadata.Labels.TryGetValue(ThePodTemplateHash, out var hash)
            && hash.Length > 0
            && owner.Name!.EndsWith("-" + hash, StringComparison.Ordinal))
        {
            // Example: owner "web-5d8f7c" with pod-template-hash "5d8f7c" gives Deployment "web".
            return new WorkloadReference
            {
                Kind = "Deployment",
                Namespace = metadata.NamespaceProperty,
                Name = owner.Name[..^(hash.Length + 1)],
            };
        }

        return new WorkloadReference
        {
            Kind = owner.Kind,
            Namespace = metadata.NamespaceProperty,
            Name = owner.Name,
        };
    }

    private static TimelineResource ResourceOf(V1ObjectReference? reference, string? space)
    {
        // A missing reference yields empty kind and name rather than null.
        var kind = reference?.Kind ?? string.Empty;

        // `regarding` on a cluster-scoped event arrives without a namespace; inheriting the
        // emitter's namespace would invent several grouping-eligible reports out of one.
        var @namespace = reference?.NamespaceProperty
                         ?? (reference?.Kind == "Node" ? null : space);

        return TimelineResource.Of(kind, @namespace, reference?.Name ?? string.Empty);
    }

    private static DateTimeOffset? InstantOf(DateTime? time)
    {
        // The value is relabelled as UTC without shifting it, so its clock digits are kept
        // whatever kind it arrived with.
        return time is { } value
            ? new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Utc))
            : null;
    }
}
