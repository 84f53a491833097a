/*
 * Each overload maps one typed client object to a domain snapshot by reading it directly, with no
 * state shared between calls. Every overload copies the name, takes the creation time through
 * CreatedAt, and marks the resource as terminating once a deletion timestamp is set. Namespaced
 * kinds also copy the namespace, while cluster-scoped kinds leave it out. Metadata must be
 * present, because it is read without a null check. Status and spec are read through
 * null-conditionals, so a missing part falls back to a fixed default instead of throwing.
 */
using k8s;
using k8s.Models;

using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>
/// The snapshot of each catalogue kind, as the list and watch readers take it from the typed
/// client's objects: the common metadata and what the kind's status line reads.
/// </summary>
internal static partial class ResourceSnapshots
{
    /// <summary>
    /// Phase reads "Unknown" when the pod has no status yet. Containers follow the order of the
    /// reported statuses, and no statuses gives an empty list. The waiting and last-termination
    /// reasons stay null unless the container is in that state.
    /// </summary>
    public static ResourceSnapshot Of(V1Pod pod) => new PodSnapshot
    {
        Name = pod.Metadata.Name,
        Namespace = pod.Metadata.NamespaceProperty,
        CreatedAt = CreatedAt(pod.Metadata),
        IsTerminating = pod.Metadata.DeletionTimestamp is not null,
        Phase = pod.Status?.Phase ?? "Unknown",
        Containers =
        [
            .. (pod.Status?.ContainerStatuses ?? []).Select(container => new ContainerSnapshot
            {
                Name = container.Name,
                Ready = container.Ready,
                RestartCount = container.RestartCount,
                WaitingReason = container.State?.Waiting?.Reason,
                LastTerminationReason = container.LastState?.Terminated?.Reason,
            }),
        ],
    };

    /// <summary>
    /// The `== true` turns a missing condition list into false. Only a Progressing condition with
    /// that exact reason sets the flag. For example, unset replicas and 2 ready replicas read as
    /// Desired 1, Ready 2.
    /// </summary>
    public static ResourceSnapshot Of(V1Deployment deployment) => new WorkloadSnapshot
    {
        Name = deployment.Metadata.Name,
        Namespace = deployment.Metadata.NamespaceProperty,
        CreatedAt = CreatedAt(deployment.Metadata),
        IsTerminating = deployment.Metadata.DeletionTimestamp is not null,
        // An unset count is the API's default of one.
        Desired = deployment.Spec?.Replicas ?? 1,
        Ready = deployment.Status?.ReadyReplicas ?? 0,
        ProgressDeadlineExceeded = deployment.Status?.Conditions?.Any(condition =>
            condition.Type == "Progressing" && condition.Reason == "ProgressDeadlineExceeded") == true,
        Paused = deployment.Spec?.Paused == true,
    };

    /// <summary>
    /// Owner comes from the first reference whose Controller is true, written as "Kind/Name", for
    /// example "Deployment/web". A null Controller does not count, and with no such reference Owner
    /// is null.
    /// </summary>
    public static ResourceSnapshot Of(V1ReplicaSet replicaSet) => new ReplicaSetSnapshot
    {
        Name = replicaSet.Metadata.Name,
        Namespace = replicaSet.Metadata.NamespaceProperty,
        CreatedAt = CreatedAt(replicaSet.Metadata),
        IsTerminating = replicaSet.Metadata.DeletionTimestamp is not null,
        Desired = replicaSet.Spec?.Replicas ?? 1,
        Ready = replicaSet.Status?.ReadyReplicas ?? 0,
        Owner = replicaSet.Metadata.OwnerReferences?.FirstOrDefault(owner => owner.Controller == true) is { } owner
            ? owner.Kind + "/" + owner.Name
            : null,
    };

    /// <summary>
    /// Uses the same replica defaults as a deployment, but sets no deadline or paused flag.
    /// </summary>
    public static ResourceSnapshot Of(V1StatefulSet statefulSet) => new WorkloadSnapshot
    {
        Name = statefulSet.Metadata.Name,
        Namespace = statefulSet.Metadata.NamespaceProperty,
        CreatedAt = CreatedAt(statefulSet.Metadata),
        IsTerminating = statefulSet.Metadata.DeletionTimestamp is not null,
        Desired = statefulSet.Spec?.Replicas ?? 1,
        Ready = statefulSet.Status?.ReadyReplicas ?? 0,
    };

    /// <summary>
    /// Both counts come from status rather than spec, so a daemon set whose status is not yet
    /// filled in reads 0 of 0.
    /// </summary>
    public static ResourceSnapshot Of(V1DaemonSet daemonSet) => new WorkloadSnapshot
    {
        Name = daemonSet.Metadata.Name,
        Namespace = daemonSet.Metadata.NamespaceProperty,
        CreatedAt = CreatedAt(daemonSet.Metadata),
        IsTerminating = daemonSet.Metadata.DeletionTimestamp is not null,
        Desired = daemonSet.Status?.DesiredNumberScheduled ?? 0,
        Ready = daemonSet.Status?.NumberReady ?? 0,
    };

    /// <summary>
    /// Each flag needs a condition of that type whose status is exactly "True". A "False" or
    /// "Unknown" condition leaves the flag false, so a running job has both flags false.
    /// </summary>
    public static ResourceSnapshot Of(V1Job job) => new JobSnapshot
    {
        Name = job.Metadata.Name,
        Namespace = job.Metadata.NamespaceProperty,
        CreatedAt = CreatedAt(job.Metadata),
        IsTerminating = job.Metadata.DeletionTimestamp is not null,
        Complete = job.Status?.Conditions?.Any(condition => condition.Type == "Complete" && condition.Status == "True") == true,
        Failed = job.Status?.Conditions?.Any(condition => condition.Type == "Failed" && condition.Status == "True") == true,
    };

    /// <summary>
    /// A missing spec gives an empty schedule. A null Suspend reads as not suspended.
    /// </summary>
    public static ResourceSnapshot Of(V1CronJob cronJob) => new CronJobSnapshot
    {
        Name = cronJob.Metadata.Name,
        Namespace = cronJob.Metadata.NamespaceProperty,
        CreatedAt = CreatedAt(cronJob.Metadata),
        IsTerminating = cronJob.Metadata.DeletionTimestamp is not null,
        Schedule = cronJob.Spec?.Schedule ?? string.Empty,
        Suspended = cronJob.Spec?.Suspend == true,
    };

    /// <summary>
    /// Most falls to 0 when the spec is missing. Target is "Kind/Name", or empty when there is no
    /// scale target. ScalingLimited needs that condition with status "True".
    /// </summary>
    public static ResourceSnapshot Of(V2HorizontalPodAutoscaler autoscaler) => new AutoscalerSnapshot
    {
        Name = autoscaler.Metadata.Name,
        Namespace = autoscaler.Metadata.NamespaceProperty,
        CreatedAt = CreatedAt(autoscaler.Metadata),
        IsTerminating = autoscaler.Metadata.DeletionTimestamp is not null,
        Current = autoscaler.Status?.CurrentReplicas ?? 0,
        // An unset lower bound is the API's default of one.
        Least = autoscaler.Spec?.MinReplicas ?? 1,
        Most = autoscaler.Spec?.MaxReplicas ?? 0,
        Target = autoscaler.Spec?.ScaleTargetRef is { } target ? target.Kind + "/" + target.Name : string.Empty,
        ScalingLimited = autoscaler.Status?.Conditions?.Any(condition =>
            condition.Type == "ScalingLimited" && condition.Status == "True") == true,
    };

    /// <summary>
    /// An unset type reads as "ClusterIP".
    /// </summary>
    public static ResourceSnapshot Of(V1Service service) => new ServiceSnapshot
    {
        Name = service.Metadata.Name,
        Namespace = service.Metadata.NamespaceProperty,
        CreatedAt = CreatedAt(service.Metadata),
        IsTerminating = service.Metadata.DeletionTimestamp is not null,
        Type = service.Spec?.Type ?? "ClusterIP",
    };

    /// <summary>
    /// Only ready addresses are summed across subsets, so not-ready addresses are ignored. Subsets
    /// holding 2 and 3 addresses give 5, and no subsets give 0.
    /// </summary>
    public static ResourceSnapshot Of(V1Endpoints endpoints) => new EndpointsSnapshot
    {
        Name = endpoints.Metadata.Name,
        Namespace = endpoints.Metadata.NamespaceProperty,
        CreatedAt = CreatedAt(endpoints.Metadata),
        IsTerminating = endpoints.Metadata.DeletionTimestamp is not null,
        ReadyAddresses = endpoints.Subsets?.Sum(subset => subset.Addresses?.Count ?? 0) ?? 0,
    };

    /// <summary>
    /// Null and empty hosts are dropped and repeats are removed by ordinal comparison, keeping
    /// first-seen order. Rule hosts "a", null, "", "a", "b" give ["a", "b"].
    /// </summary>
    public static ResourceSnapshot Of(V1Ingress ingress) => new IngressSnapshot
    {
        Name = ingress.Metadata.Name,
        Namespace = ingress.Metadata.NamespaceProperty,
        CreatedAt = CreatedAt(ingress.Metadata),
        IsTerminating = ingress.Metadata.DeletionTimestamp is not null,
        Hosts = [.. (ingress.Spec?.Rules ?? []).Select(rule => rule.Host).OfType<string>().Where(host => host.Length > 0).Distinct(StringComparer.Ordinal)],
    };

    /// <summary>
    /// Worked through the defaults: no policy types, 1 ingress rule and 2 egress rules give Ingress
    /// true, Egress true, Rules 3. With policy types ["Egress"], Ingress becomes false while Rules
    /// still counts all 3.
    /// </summary>
    public static ResourceSnapshot Of(V1NetworkPolicy policy) => new NetworkPolicySnapshot
    {
        Name = policy.Metadata.Name,
        Namespace = policy.Metadata.NamespaceProperty,
        CreatedAt = CreatedAt(policy.Metadata),
        IsTerminating = policy.Metadata.DeletionTimestamp is not null,
        // With no policy types the API takes Ingress, and Egress when egress rules are given.
        Ingress = policy.Spec?.PolicyTypes is { Count: > 0 } types ? types.Contains("Ingress") : true,
        Egress = policy.Spec?.PolicyTypes is { Count: > 0 } kinds ? kinds.Contains("Egress") : policy.Spec?.Egress is { Count: > 0 },
        Rules = (policy.Spec?.Ingress?.Count ?? 0) + (policy.Spec?.Egress?.Count ?? 0),
    };

    /// <summary>
    /// A claim with no status reads as "Pending".
    /// </summary>
    public static ResourceSnapshot Of(V1PersistentVolumeClaim claim) => new ClaimSnapshot
    {
        Name = claim.Metadata.Name,
        Namespace = claim.Metadata.NamespaceProperty,
        CreatedAt = CreatedAt(claim.Metadata),
        IsTerminating = claim.Metadata.DeletionTimestamp is not null,
        Phase = claim.Status?.Phase ?? "Pending",
    };

    /// <summary>
    /// Volumes are cluster-scoped, so no namespace is set. A missing status reads as "Pending".
    /// </summary>
    public static ResourceSnapshot Of(V1PersistentVolume volume) => new VolumeSnapshot
    {
        Name = volume.Metadata.Name,
        CreatedAt = CreatedAt(volume.Metadata),
        IsTerminating = volume.Metadata.DeletionTimestamp is not null,
        Phase = volume.Status?.Phase ?? "Pending",
    };

    /// <summary>
    /// Only the common fields are read for a service account.
    /// </summary>
    public static ResourceSnapshot Of(V1ServiceAccount account) => new ServiceAccountSnapshot
    {
        Name = account.Metadata.Name,
        Namespace = account.Metadata.NamespaceProperty,
        CreatedAt = CreatedAt(account.Metadata),
        IsTerminating = account.Metadata.DeletionTimestamp is not null,
    };

    /// <summary>
    /// Rules counts the role's policy rules, and a null list counts as 0.
    /// </summary>
    public static ResourceSnapshot Of(V1Role role) => new RoleSnapshot
    {
        Name = role.Metadata.Name,
        Namespace = role.Metadata.NamespaceProperty,
        CreatedAt = CreatedAt(role.Metadata),
        IsTerminating = role.Metadata.DeletionTimestamp is not null,
        Rules = role.Rules?.Count ?? 0,
    };

    /// <summary>
    /// Role is "Kind/Name" of the referenced role, for example "ClusterRole/view", or empty when
    /// there is no reference. Subjects counts the bound subjects, with 0 for null.
    /// </summary>
    public static ResourceSnapshot Of(V1RoleBinding binding) => new BindingSnapshot
    {
        Name = binding.Metadata.Name,
        Namespace = binding.Metadata.NamespaceProperty,
        CreatedAt = CreatedAt(binding.Metadata),
        IsTerminating = binding.Metadata.DeletionTimestamp is not null,
        Role = binding.RoleRef is { } role ? role.Kind + "/" + role.Name : string.Empty,
        Subjects = binding.Subjects?.Count ?? 0,
    };

    /// <summary>
    /// Builds the same RoleSnapshot as a namespaced role, but with no namespace.
    /// </summary>
    public static ResourceSnapshot Of(V1ClusterRole role) => new RoleSnapshot
    {
        Name = role.Metadata.Name,
        CreatedAt = CreatedAt(role.Metadata),
        IsTerminating = role.Metadata.DeletionTimestamp is not null,
        Rules = role.Rules?.Count ?? 0,
    };

    /// <summary>
    /// Builds the same BindingSnapshot as a role binding, but with no namespace.
    /// </summary>
    public static ResourceSnapshot Of(V1ClusterRoleBinding binding) => new BindingSnapshot
    {
        Name = binding.Metadata.Name,
        CreatedAt = CreatedAt(binding.Metadata),
        IsTerminating = binding.Metadata.DeletionTimestamp is not null,
        Role = binding.RoleRef is { } role ? role.Kind + "/" + role.Name : string.Empty,
        Subjects = binding.Subjects?.Count ?? 0,
    };

    /// <summary>
    /// Ready needs a Ready condition with status "True", so "Unknown" or a missing condition reads
    /// as not ready. Unschedulable is set only when the spec flag is true.
    /// </summary>
    public static ResourceSnapshot Of(V1Node node) => new NodeSnapshot
    {
        Name = node.Metadata.Name,
        CreatedAt = CreatedAt(node.Metadata),
        IsTerminating = node.Metadata.DeletionTimestamp is not null,
        Ready = node.Status?.Conditions?.Any(condition => condition.Type == "Ready" && condition.Status == "True") == true,
        Unschedulable = node.Spec?.Unschedulable == true,
    };

    /// <summary>
    /// A namespace with no status reads as "Active". IsTerminating is judged from the deletion
    /// timestamp alone, independently of Phase.
    /// </summary>
    public static ResourceSnapshot Of(V1Namespace space) => new NamespaceSnapshot
    {
        Name = space.Metadata.Name,
        CreatedAt = CreatedAt(space.Metadata),
        IsTerminating = space.Metadata.DeletionTimestamp is not null,
        Phase = space.Status?.Phase ?? "Active",
    };

    /// <summary>
    /// A missing type reads as "Normal" and a missing reason as empty. ObjectKind and ObjectName
    /// stay null when the event names no involved object.
    /// </summary>
    public static ResourceSnapshot Of(Corev1Event @event) => new EventSnapshot
    {
        Name = @event.Metadata.Name,
        Namespace = @event.Metadata.NamespaceProperty,
        CreatedAt = CreatedAt(@event.Metadata),
        IsTerminating = @event.Metadata.DeletionTimestamp is not null,
        Type = @event.Type ?? "Normal",
        Reason = @event.Reason ?? string.Empty,
        ObjectKind = @event.InvolvedObject?.Kind,
        ObjectName = @event.InvolvedObject?.Name,
    };

    /// <summary>
    /// IsNamespaced is true only for the exact scope "Namespaced". For versions v1beta1 (served)
    /// and v1 (storage), Version is "v1". With no versions at all, Version is empty.
    /// </summary>
    public static ResourceSnapshot Of(V1CustomResourceDefinition definition) => new DefinitionSnapshot
    {
        Name = definition.Metadata.Name,
        CreatedAt = CreatedAt(definition.Metadata),
        IsTerminating = definition.Metadata.DeletionTimestamp is not null,
        Group = definition.Spec?.Group ?? string.Empty,
        Kind = definition.Spec?.Names?.Kind ?? string.Empty,
        Plural = definition.Spec?.Names?.Plural ?? string.Empty,
        // The version the objects are stored at, else the first one served.
        Version = (definition.Spec?.Versions?.FirstOrDefault(version => version.Storage)
            ?? definition.Spec?.Versions?.FirstOrDefault(version => version.Served))?.Name ?? string.Empty,
        IsNamespaced = definition.Spec?.Scope == "Namespaced",
    };
}
