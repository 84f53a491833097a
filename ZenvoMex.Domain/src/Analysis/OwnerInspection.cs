namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// A pod's owner, reduced to the two values the analysers use.
/// </summary>
public sealed record OwnerInspection
{
    /// <summary>
    /// Deployment, DaemonSet, StatefulSet, Job, CronJob, ReplicaSet — or "" with no owner.
    /// </summary>
    public required string Kind { get; init; }

    /// <summary>The owner's name, or the pod's own name when there is no owner.</summary>
    public required string Name { get; init; }
}
