/*
 * Declares every built-in kind as a static ResourceKind, each started from one of two private
 * builders and adjusted with a with expression where it differs, and gathers them into All, which
 * Named searches by exact name. Of turns an operator's definition into a custom kind, built field
 * by field rather than through those builders. The kinds are records, so each with expression
 * produces a new copy and leaves the builder's result as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenvoMex.Domain.Resources;

/// <summary>The kinds this application manages, named once.</summary>
/// <remarks>
/// What changes between kinds is held here where it can be held at all, so the table, the detail and
/// the editor are not forced to restate it: what a kind may be asked for number-wise, what re-creating
/// its pods is, whether it keeps histories.
/// </remarks>
public static class ResourceKinds
{
    /// <summary>
    /// Shared by Roles, RoleBindings, ClusterRoles and ClusterRoleBindings.
    /// </summary>
    private const string Rbac = "rbac.authorization.k8s.io";

    /// <summary>
    /// Static initializers run in the order written and All reads these properties, so each kind
    /// must stay declared above All. One moved below it would be listed as null.
    /// </summary>
    public static ResourceKind Pods { get; } = Namespaced("Pods", "Pod", "", "pods", ResourceCategory.Workloads);

    /// <summary>
    /// Deployments and StatefulSets are the only built-in kinds that have all three: Replicas
    /// scaling, Restartable and Revisioned.
    /// </summary>
    public static ResourceKind Deployments { get; } = Namespaced("Deployments", "Deployment", "apps", "deployments", ResourceCategory.Workloads) with
    {
        Scaling = Scaling.Replicas,
        Restartable = true,
        Revisioned = true,
    };

    /// <summary>
    /// Scales by replicas but is neither restartable nor revisioned, unlike Deployments.
    /// </summary>
    public static ResourceKind ReplicaSets { get; } = Namespaced("ReplicaSets", "ReplicaSet", "apps", "replicasets", ResourceCategory.Workloads) with { Scaling = Scaling.Replicas };

    public static ResourceKind StatefulSets { get; } = Namespaced("StatefulSets", "StatefulSet", "apps", "statefulsets", ResourceCategory.Workloads) with
    {
        Scaling = Scaling.Replicas,
        Restartable = true,
        Revisioned = true,
    };

    /// <summary>
    /// Restartable and revisioned, but Scaling stays None.
    /// </summary>
    public static ResourceKind DaemonSets { get; } = Namespaced("DaemonSets", "DaemonSet", "apps", "daemonsets", ResourceCategory.Workloads) with
    {
        Restartable = true,
        Revisioned = true,
    };

    /// <summary>
    /// Jobs are scaled by Parallelism instead of Replicas and otherwise keep the defaults. CronJobs
    /// below take every default.
    /// </summary>
    public static ResourceKind Jobs { get; } = Namespaced("Jobs", "Job", "batch", "jobs", ResourceCategory.Workloads) with { Scaling = Scaling.Parallelism };

    public static ResourceKind CronJobs { get; } = Namespaced("CronJobs", "CronJob", "batch", "cronjobs", ResourceCategory.Workloads);

    /// <summary>
    /// This is the only built-in kind whose Version is not "v1": Namespaced sets "v1" and it is
    /// then overridden to "v2".
    /// </summary>
    public static ResourceKind HorizontalPodAutoscalers { get; } = Namespaced("HorizontalPodAutoscalers", "HorizontalPodAutoscaler", "autoscaling", "horizontalpodautoscalers", ResourceCategory.Workloads) with
    {
        Version = "v2",
        Scaling = Scaling.Autoscaler,
    };

    public static ResourceKind Services { get; } = Namespaced("Services", "Service", "", "services", ResourceCategory.Network);

    public static ResourceKind Endpoints { get; } = Namespaced("Endpoints", "Endpoints", "", "endpoints", ResourceCategory.Network);

    public static ResourceKind Ingresses { get; } = Namespaced("Ingresses", "Ingress", "networking.k8s.io", "ingresses", ResourceCategory.Network);

    public static ResourceKind NetworkPolicies { get; } = Namespaced("NetworkPolicies", "NetworkPolicy", "networking.k8s.io", "networkpolicies", ResourceCategory.Network);

    public static ResourceKind ConfigMaps { get; } = Namespaced("ConfigMaps", "ConfigMap", "", "configmaps", ResourceCategory.Configuration);

    public static ResourceKind Secrets { get; } = Namespaced("Secrets", "Secret", "", "secrets", ResourceCategory.Configuration);

    public static ResourceKind PersistentVolumeClaims { get; } = Namespaced("PersistentVolumeClaims", "PersistentVolumeClaim", "", "persistentvolumeclaims", ResourceCategory.Storage);

    /// <summary>
    /// OfTheCluster fits only core-group kinds, because it fixes the group to empty.
    /// </summary>
    public static ResourceKind PersistentVolumes { get; } = OfTheCluster("PersistentVolumes", "PersistentVolume", "persistentvolumes", ResourceCategory.Storage);

    public static ResourceKind ServiceAccounts { get; } = Namespaced("ServiceAccounts", "ServiceAccount", "", "serviceaccounts", ResourceCategory.AccessControl);

    public static ResourceKind Roles { get; } = Namespaced("Roles", "Role", Rbac, "roles", ResourceCategory.AccessControl);

    public static ResourceKind RoleBindings { get; } = Namespaced("RoleBindings", "RoleBinding", Rbac, "rolebindings", ResourceCategory.AccessControl);

    /// <summary>
    /// Built through Namespaced and then made cluster-wide, because OfTheCluster would drop the
    /// RBAC group. ClusterRoleBindings and CustomResourceDefinitions follow the same pattern.
    /// </summary>
    public static ResourceKind ClusterRoles { get; } = Namespaced("ClusterRoles", "ClusterRole", Rbac, "clusterroles", ResourceCategory.AccessControl) with { IsNamespaced = false };

    public static ResourceKind ClusterRoleBindings { get; } = Namespaced("ClusterRoleBindings", "ClusterRoleBinding", Rbac, "clusterrolebindings", ResourceCategory.AccessControl) with { IsNamespaced = false };

    public static ResourceKind Nodes { get; } = OfTheCluster("Nodes", "Node", "nodes", ResourceCategory.Cluster);

    public static ResourceKind Namespaces { get; } = OfTheCluster("Namespaces", "Namespace", "namespaces", ResourceCategory.Cluster);

    public static ResourceKind Events { get; } = Namespaced("Events", "Event", "", "events", ResourceCategory.Cluster);

    /// <summary>An operator's extension of the API, which is what opens the kinds it declares.</summary>
    public static ResourceKind CustomResourceDefinitions { get; } = Namespaced("CustomResourceDefinitions", "CustomResourceDefinition", "apiextensions.k8s.io", "customresourcedefinitions", ResourceCategory.Cluster) with { IsNamespaced = false };

    /// <summary>Every kind the application manages, at the versions it edits them.</summary>
    public static IReadOnlyList<ResourceKind> All { get; } =
    [
        Pods, Deployments, ReplicaSets, StatefulSets, DaemonSets,
        Jobs, CronJobs, HorizontalPodAutoscalers,
        Services, Endpoints, Ingresses, NetworkPolicies,
        ConfigMaps, Secrets, PersistentVolumeClaims, PersistentVolumes, ServiceAccounts,
        Roles, RoleBindings, ClusterRoles, ClusterRoleBindings,
        Nodes, Namespaces, Events,
    ];

    /// <summary>The kind with this name, compared ordinally, or <see langword="null"/>.</summary>
    public static ResourceKind? Named(string name) => All.FirstOrDefault(kind => string.Equals(kind.Name, name, StringComparison.Ordinal));

    /// <summary>The kind an operator's definition opens, as a custom kind at the definition's version.</summary>
    public static ResourceKind Of(DefinitionSnapshot definition)
    {
        ArgumentNullException.ThrowIfNull(definition);

        // Every field is taken from the definition, so the version is whichever one the definition
        // names rather than "v1". Scaling stays None, and Restartable and Revisioned stay false.
        // IsCustom makes Label the plural with its first letter raised, so a plural of "widgets"
        // is shown as "Widgets". Kinds made here are not in All, so Named does not find them.
        return new()
        {
            Name = definition.Name,
            ManifestKind = definition.Kind,
            Group = definition.Group,
            Version = definition.Version,
            Plural = definition.Plural,
            IsNamespaced = definition.IsNamespaced,
            Category = ResourceCategory.Custom,
            IsCustom = true,
        };
    }

    /// <summary>
    /// The base every built-in kind starts from: version "v1" and namespaced. Callers override
    /// Version, IsNamespaced or the optional flags afterwards.
    /// </summary>
    private static ResourceKind Namespaced(string name, string manifestKind, string group, string plural, ResourceCategory category) => new()
    {
        Name = name,
        ManifestKind = manifestKind,
        Group = group,
        Version = "v1",
        Plural = plural,
        IsNamespaced = true,
        Category = category,
    };

    /// <summary>
    /// Core group, version "v1", not namespaced. Used for PersistentVolumes, Nodes and Namespaces.
    /// </summary>
    private static ResourceKind OfTheCluster(string name, string manifestKind, string plural, ResourceCategory category)
        => Namespaced(name, manifestKind, "", plural, category) with { IsNamespaced = false };
}
