using System;
using System.Collections.Generic;

namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// One Pod's raw observed state, from which the graph builder can
/// synthesize a Pod node per inspection.
/// </summary>
public sealed record PodInspection
{
    public const string PodScheduled = "PodScheduled";

    public required string         Namespace   { get; init; }
    public required string         Name        { get; init; }
    public required DateTimeOffset CreatedAt   { get; init; }
    public required string         Phase       { get; init; }

    /// <summary>The Pod's PodScheduled condition; null if it has not
    /// been recorded yet (a decoded or older cache carries none). The
    /// graph reads a False/Unschedulable condition to span the path
    /// from the Pod to its scheduler.
    /// </summary>
    public InspectedCondition? Scheduled { get; init; }

    public IReadOnlyList<ContainerInspection> Containers { get; init; }
        = Array.Empty<ContainerInspection>();

    /// <summary>The Pod's PodReady condition — distinguished from
    /// Phase=Running: a Pod can be Running but not Ready.
    /// </summary>
    public bool Ready { get; init; }

    /// <summary>The Pod's own labels — what a Service selector, a
    /// NetworkPolicy selector, and a managing controller's selector
    /// match. Empty when the Pod carries none.
    /// </summary>
    public IReadOnlyDictionary<string, string> Labels { get; init; }
        = new Dictionary<string, string>();

    /// <summary>The controller that directly manages this Pod (its
    /// ownerReference with Controller=true) — typically the ReplicaSet
    /// a Deployment's rollout created. Null for a bare Pod.
    /// </summary>
    public OwnerInspection? Owner { get; init; }

    /// <summary>The Node this Pod was scheduled to (its
    /// spec.nodeName). Null until it is bound.
    /// </summary>
    public string? Node { get; init; }

    /// <summary>The ServiceAccount this Pod's identity is bound to —
    /// the workload's principal. Null when it names none.
    /// </summary>
    public string? ServiceAccount { get; init; }

    /// <summary>The ConfigMaps the Pod reads as data (valueFrom +
    /// envFrom + configMap volumes). The workload's edges INTO each.
    /// Sorted.
    /// </summary>
    public IReadOnlyList<string> ConfigMaps { get; init; }
        = Array.Empty<string>();

    /// <summary>Secrets the Pod consumes (secretKeyRef + envFrom +
    /// secret volumes). Sorted.
    /// </summary>
    public IReadOnlyList<string> Secrets { get; init; }
        = Array.Empty<string>();

    /// <summary>The PersistentVolumeClaims the Pod mounts
    /// (persistentVolumeClaim volumes) — the storage hop: Pod→PVC→PV.
    /// Sorted.
    /// </summary>
    public IReadOnlyList<string> Claims { get; init; }
        = Array.Empty<string>();
}
