/*
 * Opens live watches on Kubernetes resources and turns each watch's stream into the application's
 * resource events. Read looks up a per-kind Reader in the static Readers table and invokes it.
 * Each Reader calls the client's all-namespaces or namespaced watch, or the single cluster-scoped
 * watch, and passes the resulting (type, item) stream through Events. Events maps each entry
 * through ResourceSnapshots.Of into a ResourceEvent. LeanOf is a separate path that hands certain
 * kinds to CustomResources, ResourceTables or DefinitionPages; apart from the read-only Readers
 * table, the methods share no state.
 */
using System.Runtime.CompilerServices;
using k8s;
using k8s.Models;
using ZenvoMex.Application.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>
/// Watches on the resource kinds, one operation per kind, each mapping its event stream to the
/// application's resource events.
/// </summary>
internal static class ResourceWatches
{
    /// <summary>The lean watch of one kind: for custom kinds, config maps, secrets and custom resource
    /// definitions, otherwise none.</summary>
    public static LeanWatch? LeanOf(IKubernetes client, ResourceKind kind, string selector, string labels, string version)
    {
        // A null kind fails here with ArgumentNullException, before IsCustom is read on it.
        ArgumentNullException.ThrowIfNull(kind);
        // The custom test comes first, so a custom kind returns here and never reaches the
        // equality checks below. The client is not passed on this path.
        if (kind.IsCustom)
            return CustomResources.Watch(version, selector, labels);
        // Config maps and secrets share one keyed path, and the kind is passed along so the callee
        // can tell them apart. These comparisons use ResourceKind's own == operator.
        if (kind == ResourceKinds.ConfigMaps || kind == ResourceKinds.Secrets)
            return ResourceTables.WatchKeyed(kind, version, selector, labels);
        // Only this branch uses the client, and it hands the client to DefinitionPages along with
        // the version, selector and labels.
        if (kind == ResourceKinds.CustomResourceDefinitions)
            return DefinitionPages.Watch(client, version, selector, labels);
        // Null means no lean watch exists for this kind, and the caller has to use another path.
        // Pods, for example, fall through to here even though Readers has an entry for them.
        return null;
    }

    /// <summary>
    /// Each entry is keyed by ResourceKind through the dictionary's equality, and the table is
    /// built once when the type initializes. A lambda only runs when Read invokes it. Namespaced
    /// entries watch every namespace when space is null and only that namespace otherwise. The
    /// persistent volume, cluster role, cluster role binding, node and namespace entries discard
    /// space and always watch cluster-wide. Every call sets allowWatchBookmarks to true, which is
    /// why Events has to handle Bookmark. Supporting a new kind for Read means adding an entry
    /// here.
    /// </summary>
    private static readonly Dictionary<ResourceKind, Reader> Readers = new()
    {
        [ResourceKinds.Pods] = (client, space, selector, labels, version, failed, token)
            => Events(space is null
                ? client.CoreV1.WatchListPodForAllNamespacesAsync(allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token)
                : client.CoreV1.WatchListNamespacedPodAsync(space, allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.Deployments] = (client, space, selector, labels, version, failed, token)
            => Events(space is null
                ? client.AppsV1.WatchListDeploymentForAllNamespacesAsync(allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token)
                : client.AppsV1.WatchListNamespacedDeploymentAsync(space, allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.ReplicaSets] = (client, space, selector, labels, version, failed, token)
            => Events(space is null
                ? client.AppsV1.WatchListReplicaSetForAllNamespacesAsync(allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token)
                : client.AppsV1.WatchListNamespacedReplicaSetAsync(space, allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.StatefulSets] = (client, space, selector, labels, version, failed, token)
            => Events(space is null
                ? client.AppsV1.WatchListStatefulSetForAllNamespacesAsync(allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token)
                : client.AppsV1.WatchListNamespacedStatefulSetAsync(space, allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.DaemonSets] = (client, space, selector, labels, version, failed, token)
            => Events(space is null
                ? client.AppsV1.WatchListDaemonSetForAllNamespacesAsync(allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token)
                : client.AppsV1.WatchListNamespacedDaemonSetAsync(space, allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.Jobs] = (client, space, selector, labels, version, failed, token)
            => Events(space is null
                ? client.BatchV1.WatchListJobForAllNamespacesAsync(allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token)
                : client.BatchV1.WatchListNamespacedJobAsync(space, allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.CronJobs] = (client, space, selector, labels, version, failed, token)
            => Events(space is null
                ? client.BatchV1.WatchListCronJobForAllNamespacesAsync(allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token)
                : client.BatchV1.WatchListNamespacedCronJobAsync(space, allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.HorizontalPodAutoscalers] = (client, space, selector, labels, version, failed, token)
            => Events(space is null
                ? client.AutoscalingV2.WatchListHorizontalPodAutoscalerForAllNamespacesAsync(allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token)
                : client.AutoscalingV2.WatchListNamespacedHorizontalPodAutoscalerAsync(space, allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.Services] = (client, space, selector, labels, version, failed, token)
            => Events(space is null
                ? client.CoreV1.WatchListServiceForAllNamespacesAsync(allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token)
                : client.CoreV1.WatchListNamespacedServiceAsync(space, allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.Endpoints] = (client, space, selector, labels, version, failed, token)
            => Events(space is null
                ? client.CoreV1.WatchListEndpointsForAllNamespacesAsync(allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token)
                : client.CoreV1.WatchListNamespacedEndpointsAsync(space, allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.Ingresses] = (client, space, selector, labels, version, failed, token)
            => Events(space is null
                ? client.NetworkingV1.WatchListIngressForAllNamespacesAsync(allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token)
                : client.NetworkingV1.WatchListNamespacedIngressAsync(space, allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.NetworkPolicies] = (client, space, selector, labels, version, failed, token)
            => Events(space is null
                ? client.NetworkingV1.WatchListNetworkPolicyForAllNamespacesAsync(allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token)
                : client.NetworkingV1.WatchListNamespacedNetworkPolicyAsync(space, allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.PersistentVolumeClaims] = (client, space, selector, labels, version, failed, token)
            => Events(space is null
                ? client.CoreV1.WatchListPersistentVolumeClaimForAllNamespacesAsync(allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token)
                : client.CoreV1.WatchListNamespacedPersistentVolumeClaimAsync(space, allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.PersistentVolumes] = (client, _, selector, labels, version, failed, token) => Events(
            client.CoreV1.WatchListPersistentVolumeAsync(allowWatchBookmarks: true, fieldSelector: selector,
                labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.ServiceAccounts] = (client, space, selector, labels, version, failed, token)
            => Events(space is null
                ? client.CoreV1.WatchListServiceAccountForAllNamespacesAsync(allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token)
                : client.CoreV1.WatchListNamespacedServiceAccountAsync(space, allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.Roles] = (client, space, selector, labels, version, failed, token)
            => Events(space is null
                ? client.RbacAuthorizationV1.WatchListRoleForAllNamespacesAsync(allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token)
                : client.RbacAuthorizationV1.WatchListNamespacedRoleAsync(space, allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.RoleBindings] = (client, space, selector, labels, version, failed, token)
            => Events(space is null
                ? client.RbacAuthorizationV1.WatchListRoleBindingForAllNamespacesAsync(allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token)
                : client.RbacAuthorizationV1.WatchListNamespacedRoleBindingAsync(space, allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.ClusterRoles] = (client, _, selector, labels, version, failed, token) => Events(
            client.RbacAuthorizationV1.WatchListClusterRoleAsync(allowWatchBookmarks: true, fieldSelector: selector,
                labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.ClusterRoleBindings] = (client, _, selector, labels, version, failed, token) => Events(
            client.RbacAuthorizationV1.WatchListClusterRoleBindingAsync(allowWatchBookmarks: true, fieldSelector: selector,
                labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.Nodes] = (client, _, selector, labels, version, failed, token) => Events(
            client.CoreV1.WatchListNodeAsync(allowWatchBookmarks: true, fieldSelector: selector,
                labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.Namespaces] = (client, _, selector, labels, version, failed, token) => Events(
            client.CoreV1.WatchListNamespaceAsync(allowWatchBookmarks: true, fieldSelector: selector,
                labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),

        [ResourceKinds.Events] = (client, space, selector, labels, version, failed, token)
            => Events(space is null
                ? client.CoreV1.WatchListEventForAllNamespacesAsync(allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token)
                : client.CoreV1.WatchListNamespacedEventAsync(space, allowWatchBookmarks: true,
                    fieldSelector: selector, labelSelector: labels, resourceVersion: version, onError: failed, cancellationToken: token), ResourceSnapshots.Of),
    };

    /// <summary>The open watch of one kind of the catalogue, its section and resource version pinned.</summary>
    public static IAsyncEnumerable<ResourceEvent> Read(IKubernetes client, ResourceKind kind, string? space, string selector,
        string? labels, string? version, Action<Exception> failed, CancellationToken token)
    {
        // A kind with no entry in the table is rejected with ArgumentException, and the message
        // names the kind. A null kind makes the dictionary lookup itself throw
        // ArgumentNullException.
        if (!Readers.TryGetValue(kind, out var reader))
            throw new ArgumentException(kind.Name + " is no kind of the catalogue.", nameof(kind));
        // The result is an async iterator from Events, so none of its mapping code runs until the
        // caller enumerates it. The failed callback goes to the client's onError, and the token
        // goes to the client's cancellationToken.
        return reader(client, space, selector, labels, version, failed, token);
    }

    /// <summary>The events of one listing's watch, mapped to the application's resource events.</summary>
    private static async IAsyncEnumerable<ResourceEvent> Events<TItem>(IAsyncEnumerable<(WatchEventType Type, TItem Item)> events,
        Func<TItem, ResourceSnapshot> snapshot, [EnumeratorCancellation] CancellationToken token = default)
        where TItem : IMetadata<V1ObjectMeta>
    {
        // Events is invoked without a token, so this token is default unless the consumer supplies
        // one through WithCancellation when enumerating; [EnumeratorCancellation] routes that
        // token here. Cancellation of the watch itself travels through the token given to the
        // client call. ConfigureAwait(false) keeps continuations off any captured context.
        await foreach (var (type, item) in events.WithCancellation(token).ConfigureAwait(false))
        {
            // The version is read null-safely before the event type is examined, so a bookmark can
            // carry it. It is null when the item or its metadata is null, and the
            // IMetadata<V1ObjectMeta> constraint is what makes Metadata readable here. The switch
            // below casts its first arm to ResourceEventKind? so that the null arm type-checks.
            // For example, a watch Error event maps to null and is dropped.
            var version = item?.Metadata?.ResourceVersion;

            // Additions, modifications and deletions are passed on as changes; a bookmark only carries
            // the version to resume after, and any other event is passed over.
            var kind = type switch
            {
                WatchEventType.Added => (ResourceEventKind?)ResourceEventKind.Added,
                WatchEventType.Modified => ResourceEventKind.Modified,
                WatchEventType.Deleted => ResourceEventKind.Deleted,
                WatchEventType.Bookmark => ResourceEventKind.Bookmark,
                _ => null,
            };
            // A bookmark becomes an event carrying only the version; no snapshot is taken, even
            // when an item is present.
            if (kind is ResourceEventKind.Bookmark)
            {
                // The version can be null here, and ResourceEvent.Bookmark receives it as it is.
                yield return ResourceEvent.Bookmark(version);
                // Without this continue, a bookmark with a non-null item would also pass the check
                // below and be yielded a second time, as a change.
                continue;
            }

            // The pattern unwraps the nullable kind. An unmapped type, or an added, modified or
            // deleted event whose item is null, yields nothing. For example, Modified for a pod
            // whose metadata version is "42" yields Changed(Modified, ResourceSnapshots.Of(pod),
            // "42").
            if (kind is { } known && item is not null)
                yield return ResourceEvent.Changed(known, snapshot(item), version);
        }
    }

    /// <summary>
    /// This is the shape every Readers entry has. A null space selects the all-namespaces watch,
    /// and cluster-scoped entries ignore space entirely. The selector is a non-null field selector,
    /// while labels and version may be null and go straight to the client call.
    /// </summary>
    private delegate IAsyncEnumerable<ResourceEvent> Reader(IKubernetes client, string? space, string selector,
        string? labels, string? version, Action<Exception> failed, CancellationToken token);
}
