using System;

namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// One ReplicaSet's reconcile state — the rung between a Deployment
/// and its Pods on a rollout. The cross-resource graph turns it into
/// owner edges and findings.
/// </summary>
public sealed record ReplicaSetInspection
{
    public required string Namespace { get; init; }
    public required string Name      { get; init; }

    /// <summary>The Deployment that owns this ReplicaSet in the same
    /// namespace — the controlling ownerReference's name, or null
    /// when the ReplicaSet carries none (not owned by a Deployment).
    /// </summary>
    public string? Deployment { get; init; }

    /// <summary>metadata.generation — bumped by the API server on
    /// every ReplicaSet spec change.
    /// </summary>
    public long Revision { get; init; }

    /// <summary>The owning Deployment's metadata.uid — lets the graph
    /// name an orphan (owner gone or recreated) versus a
    /// merely-missing link. Null when unowned or not reported.
    /// </summary>
    public string? DeploymentUid { get; init; }

    /// <summary>metadata.creationTimestamp — ages an orphan once the
    /// cache outlives a deleted Deployment.
    /// </summary>
    public DateTimeOffset? CreatedAt { get; init; }

    /// <summary>status.replicas — the pods the ReplicaSet currently
    /// holds.</summary>
    public int Desired { get; init; }

    /// <summary>status.readyReplicas — how many of those are Ready.
    /// </summary>
    public int Ready { get; init; }
}
