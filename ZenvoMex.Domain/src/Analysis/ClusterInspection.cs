/*
 * Holds the results of one inspection of a cluster as a record with one read-only list per kind of
 * object, with no further logic. Because every property is init-only, callers build it with an
 * object initializer or copy it with `with`.
 */
namespace ZenvoMex.Domain.Analysis;

using System.Collections.Generic;
using ZenvoMex.Domain.Recommendations;


/// <summary>
/// Everything the cluster's queries saw. Every list starts empty, so a query that returned
/// nothing leaves an empty list rather than null.
/// </summary>
public sealed record ClusterInspection
{
    /// <summary>
    /// A single shared instance with every list empty; `with` copies it into a new record and
    /// leaves this one as it is.
    /// </summary>
    public static ClusterInspection Empty { get; } = new();

    /// <summary>
    /// Record equality compares these lists by reference, so two inspections with equal contents in
    /// different list instances are not equal.
    /// </summary>
    public IReadOnlyList<PodInspection> Pods { get; init; } = [];
    public IReadOnlyList<WorkloadInspection> Workloads { get; init; } = [];
    public IReadOnlyList<NodeInspection> Nodes { get; init; } = [];
    public IReadOnlyList<ServiceInspection> Services { get; init; } = [];
    public IReadOnlyList<IngressInspection> Ingresses { get; init; } = [];
    public IReadOnlyList<ClaimInspection> Claims { get; init; } = [];
    /// <summary>
    /// Holds only names as strings, unlike the other lists, which hold inspection records.
    /// </summary>
    public IReadOnlyList<string> StorageClasses { get; init; } = [];
    public IReadOnlyList<JobInspection> Jobs { get; init; } = [];
    public IReadOnlyList<AutoscalerInspection> Autoscalers { get; init; } = [];
    public IReadOnlyList<ObjectWarnings> Warnings { get; init; } = [];
    public IReadOnlyList<DisruptionBudgetInspection> DisruptionBudgets { get; init; } = [];
    public IReadOnlyList<ReplicaSetInspection> ReplicaSets { get; init; } = [];
    public IReadOnlyList<VolumeInspection> Volumes { get; init; } = [];
    public IReadOnlyList<NetworkPolicyInspection> NetworkPolicies { get; init; } = [];
    public IReadOnlyList<ContainerHistory> Histories { get; init; } = [];
}
