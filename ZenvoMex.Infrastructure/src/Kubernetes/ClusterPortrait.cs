using System.Text.Json;
using k8s;
using k8s.Models;
using ZenvoMex.Application.Resources;
using ZenvoMex.Domain.Resources;
using Microsoft.Extensions.Logging;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>The cluster's four adopted kinds behind one lifetime.</summary>
/// <remarks>
/// One Watch list per kind, before the operator has asked for anything, and one shared funnel:
/// the same encounter and disposal for pods and nodes alike. A kind is followed only when its
/// client crosses to the operation; <see cref="Follow"/> is that crossing.
/// </remarks>
internal sealed class ClusterPortrait : IDisposable
{
    private readonly CancellationTokenSource _stopping = new();

    public ClusterPortrait(
        IKubernetes client, ListingLimits limits, TimeProvider time, string context, ILogger log
    )
    {
        ArgumentNullException.ThrowIfNull(client);
        ArgumentNullException.ThrowIfNull(limits);
        ArgumentNullException.ThrowIfNull(time);
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(log);

        // All four kinds share this one token, so a single Dispose stops every list and watch
        // together.
        var clientStop = _stopping.Token;

        // Each kind gets a list call for the first picture and a watch factory that resumes from
        // the given resource version. The "failed" callback is handed to the watch so errors reach
        // the kept kind.
        Pods = new KeptKind<V1Pod>("pods",
            token => LeanLists.ListAsync<V1PodList, V1Pod>(client, ResourceKinds.Pods, null, limits, token),
            (version, failed, token) =>
                client.CoreV1.WatchListPodForAllNamespacesAsync(true, null, null, null, null, null,
                    version, null, null, null, failed, token),
            time, context, log, clientStop);

        ReplicaSets = new KeptKind<V1ReplicaSet>("replicasets",
            token => LeanLists.ListAsync<V1ReplicaSetList, V1ReplicaSet>(client, ResourceKinds.ReplicaSets,
                null, limits, token),
            (version, failed, token) =>
                client.AppsV1.WatchListReplicaSetForAllNamespacesAsync(true, null, null, null, null, null,
                    version, null, null, null, failed, token),
            time, context, log, clientStop);

        Jobs = new KeptKind<V1Job>("jobs",
            token => LeanLists.ListAsync<V1JobList, V1Job>(client, ResourceKinds.Jobs, null, limits, token),
            (version, failed, token) =>
                client.BatchV1.WatchListJobForAllNamespacesAsync(true, null, null, null, null, null,
                    version, null, null, null, failed, token),
            time, context, log, clientStop);

        // Nodes are cluster-scoped and use the plain node watch. Its parameter order differs from
        // the all-namespaces watches, so the version sits in a different position.
        Nodes = new KeptKind<V1Node>("nodes",
            token => LeanLists.ListAsync<V1NodeList, V1Node>(client, ResourceKinds.Nodes, null, limits, token),
            (version, failed, token) =>
                client.CoreV1.WatchListNodeAsync(true, null, null, null, null, version, null,
                    null, null, null, failed, token),
            time, context, log, clientStop);
    }

    public KeptKind<V1Pod> Pods { get; }

    public KeptKind<V1ReplicaSet> ReplicaSets { get; }

    public KeptKind<V1Job> Jobs { get; }

    public KeptKind<V1Node> Nodes { get; }

    /// <summary>
    /// Cross every kind to the operation.
    /// </summary>
    public void Follow()
    {
        Pods.Follow();
        ReplicaSets.Follow();
        Jobs.Follow();
        Nodes.Follow();
    }

    /// <summary>
    /// Cancels the shared token and nothing else. The token source itself is not disposed, so
    /// tokens already handed out stay usable after shutdown.
    /// </summary>
    public void Dispose() => _stopping.Cancel();
}

internal static class CustomResources
{
    public static async Task<ResourcePage> ReadAsync(
        IKubernetes client, ResourceKind kind, string? space, string? labels,
        int limit, string? from, CancellationToken token
    )
    {
        // Namespaced kinds with no namespace given are listed across all namespaces.
        // Cluster-scoped kinds ignore the namespace argument entirely.
        var result = kind.IsNamespaced
            ? space is null
                ? await client.CustomObjects.ListCustomObjectForAllNamespacesAsync<JsonElement>(
                    kind.Group, kind.Version, kind.Plural,
                    continueParameter: from, labelSelector: labels, limit: limit, cancellationToken: token)
                : await client.CustomObjects.ListNamespacedCustomObjectAsync<JsonElement>(
                    kind.Group, kind.Version, space, kind.Plural,
                    continueParameter: from, labelSelector: labels, limit: limit, cancellationToken: token)
            : await client.CustomObjects.ListClusterCustomObjectAsync<JsonElement>(
                kind.Group, kind.Version, kind.Plural,
                continueParameter: from, labelSelector: labels, limit: limit, cancellationToken: token);

        // A response without an "items" array yields an empty page instead of failing.
        var items = result.TryGetProperty("items", out var entries) && entries.ValueKind == JsonValueKind.Array
            ? entries.EnumerateArray().Select(SnapshotOf).ToList()
            : [];

        var metadata = result.TryGetProperty("metadata", out var meta) ? meta : default;
        var next = TextOf(metadata, "continue");
        var version = TextOf(metadata, "resourceVersion");

        // An empty "continue" or "resourceVersion" becomes null, so callers can test for null
        // alone to know whether another page follows.
        return new ResourcePage
        {
            Items = items,
            Continue = next is { Length: > 0 } ? next : null,
            Version = version is { Length: > 0 } ? version : null,
        };
    }

    public static LeanWatch Watch(string version, string? fields, string? labels) => new()
    {
        // A CRD is a custom resource by nature; the variant negotiation applies to the built-in
        // families, where apimachinery generated a flavoured decoder per kind.
        Accepted = LeanWatches.Whole,
        Version = version,
        Fields = fields,
        Labels = labels,
        Read = (change, resource, _) => ValueTask.FromResult(
            change != ResourceEventKind.Bookmark && resource.ValueKind == JsonValueKind.Object
                ? ResourceEvent.Changed(change, SnapshotOf(resource), LeanWatches.VersionOf(resource))
                : ResourceEvent.Bookmark(LeanWatches.VersionOf(resource))),
    };

    /// <summary>
    /// The base members of an unknown kind, taken from whatever shape the CRD chose to give.
    /// </summary>
    /// <remarks>
    /// <para>An unknown kind has no generated type to deserialize, so it is read as a
    /// <see cref="JsonElement"/>. Nothing material lives here: not an image, not a label set,
    /// not a phase with a vocabulary, because none of that is reachable without knowing the kind.
    /// Namespace, name, creation instant, and whichever Ready condition the status holds; the
    /// status value and reason pass through verbatim. A missing or malformed creation timestamp
    /// lands at the epoch.</para>
    /// </remarks>
    public static ResourceSnapshot SnapshotOf(JsonElement resource)
    {
        var metadata = resource.TryGetProperty("metadata", out var meta) ? meta : default;
        // Only a condition whose "type" is exactly "Ready" counts, and the first such entry wins.
        // A missing status, a non-object status or non-array conditions leave the default element,
        // so Ready and ReadyReason come out null.
        var ready = resource.TryGetProperty("status", out var status)
            && status.ValueKind == JsonValueKind.Object
            && status.TryGetProperty("conditions", out var conditions)
            && conditions.ValueKind == JsonValueKind.Array
            ? conditions.EnumerateArray().FirstOrDefault(condition => TextOf(condition, "type") == "Ready")
            : default;

        return new CustomSnapshot
        {
            Name = TextOf(metadata, "name") ?? "",
            Namespace = TextOf(metadata, "namespace"),
            CreatedAt = InstantOf(TextOf(metadata, "creationTimestamp")) ?? DateTimeOffset.UnixEpoch,
            IsTerminating = TextOf(metadata, "deletionTimestamp") is not null,
            Ready = TextOf(ready, "status"),
            ReadyReason = TextOf(ready, "reason"),
        };
    }

    /// <summary>
    /// Tolerates default and non-object elements, so callers can pass a missing "metadata" or a
    /// missing Ready condition straight in. A field that is absent, null or not a string reads as
    /// null, never as text.
    /// </summary>
    private static string? TextOf(JsonElement element, string name) => element.ValueKind == JsonValueKind.Object
        && element.TryGetProperty(name, out var field)
        && field.ValueKind == JsonValueKind.String
        ? field.GetString()
        : null;

    /// <summary>
    /// A null or unparsable text yields null rather than throwing. A timestamp with no offset is
    /// read as UTC, not local time.
    /// </summary>
    private static DateTimeOffset? InstantOf(string? text) => DateTimeOffset.TryParse(text,
        System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out var instant)
        ? instant
        : null;
}
