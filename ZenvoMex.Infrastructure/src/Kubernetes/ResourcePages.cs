using k8s;
using k8s.Models;

using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>
/// One <b>page</b> of the resources of a kind – fetched from the cluster by the <b>stated limit</b>
/// and continuation <b>token</b>, <i>never</i> fully; the footing of the <i>finite</i> table
/// model.
/// </summary>
internal sealed record ResourcePage
{
    /// <summary>
    /// Snapshots in the order the server listed them; may be empty.
    /// </summary>
    public required IReadOnlyList<ResourceSnapshot> Items { get; init; }

    /// <summary>
    /// <see langword="null"/> when this was the <b>last</b> page; otherwise the continuation
    /// token of the next one.
    /// </summary>
    public string? Continue { get; init; }

    /// <summary>The version of this <b>listing snapshot</b> – the anchor of the <b>watch</b>.</summary>
    public string? Version { get; init; }
}

/// <summary>
/// <b>Paged</b> access to the cluster's resources: <b>one</b> kind, <i>one</i> page.
/// </summary>
internal static class ResourcePages
{
    /// <summary>
    /// The one shape every reader shares, which lets the lean readers, the keyed table readers and
    /// DefinitionPages.ReadAsync sit in a single dictionary.
    /// </summary>
    private delegate Task<ResourcePage> Reader(
        IKubernetes client,
        string? space,
        string? labels,
        int limit,
        string? from,
        CancellationToken token);

    // The page reader of each built-in kind; most read a <b>lean</b> page through the
    // <see cref="LeanPage"/> query parameters.
    private static readonly Dictionary<ResourceKind, Reader> Readers = new()
    {
        [ResourceKinds.Pods] = Lean<V1PodList, V1Pod>(ResourceKinds.Pods, ResourceSnapshots.Of),
        [ResourceKinds.Deployments] = Lean<V1DeploymentList, V1Deployment>(ResourceKinds.Deployments, ResourceSnapshots.Of),
        [ResourceKinds.ReplicaSets] = Lean<V1ReplicaSetList, V1ReplicaSet>(ResourceKinds.ReplicaSets, ResourceSnapshots.Of),
        [ResourceKinds.StatefulSets] = Lean<V1StatefulSetList, V1StatefulSet>(ResourceKinds.StatefulSets, ResourceSnapshots.Of),
        [ResourceKinds.DaemonSets] = Lean<V1DaemonSetList, V1DaemonSet>(ResourceKinds.DaemonSets, ResourceSnapshots.Of),
        [ResourceKinds.Jobs] = Lean<V1JobList, V1Job>(ResourceKinds.Jobs, ResourceSnapshots.Of),
        [ResourceKinds.CronJobs] = Lean<V1CronJobList, V1CronJob>(ResourceKinds.CronJobs, ResourceSnapshots.Of),
        [ResourceKinds.HorizontalPodAutoscalers] = Lean<V2HorizontalPodAutoscalerList, V2HorizontalPodAutoscaler>(
            ResourceKinds.HorizontalPodAutoscalers, ResourceSnapshots.Of),
        [ResourceKinds.Services] = Lean<V1ServiceList, V1Service>(ResourceKinds.Services, ResourceSnapshots.Of),
        [ResourceKinds.Endpoints] = Lean<V1EndpointsList, V1Endpoints>(ResourceKinds.Endpoints, ResourceSnapshots.Of),
        [ResourceKinds.Ingresses] = Lean<V1IngressList, V1Ingress>(ResourceKinds.Ingresses, ResourceSnapshots.Of),
        [ResourceKinds.NetworkPolicies] = Lean<V1NetworkPolicyList, V1NetworkPolicy>(
            ResourceKinds.NetworkPolicies, ResourceSnapshots.Of),
        // ConfigMaps / Secrets are read <b>table-backed</b> (<see cref="ResourceTables"/>), with
        // their keys.
        [ResourceKinds.ConfigMaps] = (client, space, labels, limit, from, token) =>
            ResourceTables.ReadKeyedAsync(client, ResourceKinds.ConfigMaps, space, labels, limit, from, token),
        [ResourceKinds.Secrets] = (client, space, labels, limit, from, token) =>
            ResourceTables.ReadKeyedAsync(client, ResourceKinds.Secrets, space, labels, limit, from, token),
        [ResourceKinds.PersistentVolumeClaims] = Lean<V1PersistentVolumeClaimList, V1PersistentVolumeClaim>(
            ResourceKinds.PersistentVolumeClaims, ResourceSnapshots.Of),
        [ResourceKinds.PersistentVolumes] = Lean<V1PersistentVolumeList, V1PersistentVolume>(
            ResourceKinds.PersistentVolumes, ResourceSnapshots.Of),
        [ResourceKinds.ServiceAccounts] = Lean<V1ServiceAccountList, V1ServiceAccount>(ResourceKinds.ServiceAccounts, ResourceSnapshots.Of),
        [ResourceKinds.Roles] = Lean<V1RoleList, V1Role>(ResourceKinds.Roles, ResourceSnapshots.Of),
        [ResourceKinds.RoleBindings] = Lean<V1RoleBindingList, V1RoleBinding>(ResourceKinds.RoleBindings, ResourceSnapshots.Of),
        [ResourceKinds.ClusterRoles] = Lean<V1ClusterRoleList, V1ClusterRole>(ResourceKinds.ClusterRoles, ResourceSnapshots.Of),
        [ResourceKinds.ClusterRoleBindings] = Lean<V1ClusterRoleBindingList, V1ClusterRoleBinding>(
            ResourceKinds.ClusterRoleBindings, ResourceSnapshots.Of),
        [ResourceKinds.Nodes] = Lean<V1NodeList, V1Node>(ResourceKinds.Nodes, ResourceSnapshots.Of),
        [ResourceKinds.Namespaces] = Lean<V1NamespaceList, V1Namespace>(ResourceKinds.Namespaces, ResourceSnapshots.Of),
        [ResourceKinds.Events] = Lean<Corev1EventList, Corev1Event>(ResourceKinds.Events, ResourceSnapshots.Of),
        [ResourceKinds.CustomResourceDefinitions] = DefinitionPages.ReadAsync,
    };

    /// <summary>
    /// One <b>page</b> of <paramref name="kind"/> – a <i>built-in</i> kind through
    /// <see cref="Readers"/> (throws for one it does not cover), or a custom kind's instances.
    /// </summary>
    /// <param name="labels">The <b>label selector</b> – <i>server-side</i>.</param>
    public static Task<ResourcePage> ReadAsync(
        IKubernetes client,
        ResourceKind kind,
        string? space,
        string? labels,
        int limit,
        string? from,
        CancellationToken token)
    {
        // Custom kinds are dispatched before the table lookup, so they never need an entry in
        // Readers.
        if (kind.IsCustom) return CustomResources.ReadAsync(client, kind, space, labels, limit, from, token);
        // A built-in kind without a reader throws rather than yielding an empty page, so a
        // catalogue kind left out of Readers fails at the first read.
        return Readers.TryGetValue(kind, out var read)
            ? read(client, space, labels, limit, from, token)
            : throw new ArgumentException($"{kind.Name} is no kind of the catalogue.", nameof(kind));
    }

    /// <summary>One <b>lean</b> page of a kind.</summary>
    private static Reader Lean<TList, TItem>(
        ResourceKind kind,
        Func<TItem, ResourceSnapshot> snapshot) where TList : IItems<TItem>, IMetadata<V1ListMeta> =>
        async (client, space, labels, limit, from, token) =>
            Paged(await LeanLists.ReadAsync<TList>(client, kind, space, new LeanPage
            {
                // Limit, continuation token and selector pass through unchanged; this reader does
                // no paging or filtering of its own.
                Limit = limit,
                From = from,
                Labels = labels,
            }, token).ConfigureAwait(false), snapshot);

    /// <summary>
    /// A null Items list yields an empty page rather than an error; each item is mapped once by
    /// snapshot, in list order.
    /// </summary>
    private static ResourcePage Paged<TItem>(IItems<TItem> list, Func<TItem, ResourceSnapshot> snapshot)
    {
        // Read through a cast because Paged only demands IItems; a list without metadata gives a
        // null Continue and Version, which callers see as a last page.
        var meta = (list as IMetadata<V1ListMeta>)?.Metadata;
        // An empty continue token is folded to null, so callers test one value for the last page;
        // Version is normalised the same way.
        var token = meta?.ContinueProperty;
        return new ResourcePage
        {
            Items = [.. (list.Items ?? new List<TItem>()).Select(snapshot)],
            Continue = string.IsNullOrEmpty(token) ? null : token,
            Version = string.IsNullOrEmpty(meta?.ResourceVersion) ? null : meta.ResourceVersion,
        };
    }
}
