using System.Globalization;
using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Domain.Timeline;

/// <summary>
/// What happened, read off what exists.
///
/// <para>
/// A watch starts empty, and history before it lives in what the objects still remember:
/// </para>
/// <list type="bullet">
/// <item>Past rollouts, from the ReplicaSets still present (creation time, Deployment, uid and
/// revision).</item>
/// <item>The most recent death of each container — exit code, the kubelet's reason, and when.</item>
/// <item>That a node has been in trouble, since the condition's own transition time.</item>
/// <item>When a Job finished — the Job objects, not the pods, keep this.</item>
/// </list>
///
/// <para>
/// Every moment this reads out is a reported time carried unchanged into the entry's Start — never
/// <c>DateTimeOffset.UtcNow</c>.
/// </para>
/// </summary>
public static class TimelineDerivation
{
    /// <summary>Records everything the state says about the past. Entry keys make a repeat land on
    /// the same entry, so it is safe to run on every watch.</summary>
    public static void Record(TimelineLog log, ClusterInspection inspection)
    {
        ArgumentNullException.ThrowIfNull(log);
        ArgumentNullException.ThrowIfNull(inspection);

        // Past rollouts are read off the ReplicaSets still present: every one with a positive
        // revision carries its creation time, its Deployment, and the Deployment's uid.
        foreach (var replicaSet in inspection.ReplicaSets)
        {
            // ReplicaSets with no Deployment, with revision 0 or less, or with no creation time
            // give no rollout, because there is nothing to anchor the key or the start to.
            if (replicaSet is not null
                && replicaSet.Deployment is { } deployment
                && replicaSet.Revision > 0
                && replicaSet.CreatedAt is { } created)
            {
                var reference = new WorkloadReference
                {
                    Kind = "Deployment",
                    Namespace = replicaSet.Namespace,
                    Name = deployment
                };

                // This uses the same key builder as live observation. The key is kind, resource,
                // uid and revision, so a rollout derived here and one seen live land on the same
                // entry.
                log.Add(TimelineChanges.RolloutOf(
                    TimelineEntryKind.RolloutStarted,
                    TimelineResource.Of("Deployment", replicaSet.Namespace, deployment), reference,
                    replicaSet.DeploymentUid, replicaSet.Revision.ToString(CultureInfo.InvariantCulture),
                    created));
            }
        }

        foreach (var pod in inspection.Pods)
        {
            // Keyed on the pod, so deriving again lands on the same entry.
            var resource = TimelineResource.Of("Pod", pod.Namespace, pod.Name);
            var workload = WorkloadOf(pod, inspection);

            foreach (var container in pod.Containers)
            {
                // A container that never ended, or whose end has no reported time, has nothing to
                // place on the timeline.
                if (container.LastEnd is not { } end || end.At is not { } at)
                {
                    continue;
                }

                log.Add(TimelineChanges.TerminationOf(resource, workload, container.Name, end, at));
            }
        }

        // Node troubles that began before we looked, at the conditions' own transition times.
        foreach (var node in inspection.Nodes)
        {
            var resource = TimelineResource.Of("Node", null, node.Name);

            foreach (var condition in node.Conditions)
            {
                // A trouble with no reported transition time is skipped, because starting it now
                // would make it look new.
                if (TimelineChanges.IsTrouble(condition) && condition.Since is { } since
                    && !log.IsOpen(resource, TimelineEntryKind.NodeCondition, condition.Type))
                {
                    log.Add(TimelineChanges.NodeConditionOf(resource, condition, since));
                }
            }
        }

        // A Job that finished is recorded from its own conditions, with the condition's time as
        // its instant.
        foreach (var job in inspection.Jobs)
        {
            // Failure takes precedence over completion. A finished condition with no Since time
            // records nothing.
            if ((job.Failure?.Holds == true ? job.Failure : job.Completion?.Holds == true ? job.Completion : null) is { Since: { } since } finished)
            {
                var resource = TimelineResource.Of("Job", job.Namespace, job.Name);

                log.Add(new TimelineEntry
                {
                    Key = TimelineEntry.KeyOf(TimelineEntryKind.JobFinished, resource, since),
                    Start = since,
                    Resource = resource,
                    Workload = new WorkloadReference { Kind = "Job", Namespace = job.Namespace, Name = job.Name },
                    Kind = TimelineEntryKind.JobFinished,
                    Severity = finished == job.Failure
                        ? TimelineSeverity.Error
                        : TimelineSeverity.Normal,
                    Reason = finished.Type,
                    Message = finished.Message ?? finished.Reason ?? string.Empty
                });
            }
        }
    }

    /// <summary>Which workload a pod belongs to — through its ReplicaSet, which is what a Deployment
    /// is. Null when the pod has no owner.</summary>
    public static WorkloadReference? WorkloadOf(PodInspection pod, ClusterInspection inspection)
    {
        ArgumentNullException.ThrowIfNull(pod);
        ArgumentNullException.ThrowIfNull(inspection);

        if (pod.Owner is not { } owner)
        {
            return null;
        }

        if (owner.Kind == "ReplicaSet")
        {
            // If the ReplicaSet is not in the inspection, the pod falls through and is attributed
            // to the ReplicaSet itself.
            var replicaSet = inspection.ReplicaSets.FirstOrDefault(
                each => each.Namespace == pod.Namespace && each.Name == owner.Name);

            if (replicaSet?.Deployment is { } deployment)
            {
                return new WorkloadReference
                {
                    Kind = "Deployment", Namespace = pod.Namespace, Name = deployment
                };
            }
        }

        return new WorkloadReference
        {
            Kind = owner.Kind, Namespace = pod.Namespace, Name = owner.Name
        };
    }
}
