using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using k8s;
using k8s.Autorest;
using ZenvoMex.Application.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>
/// Reads and watches Kubernetes resources in the very lightest shape the API server can answer
/// with — every resource but only its metadata, named, namespaced and created.
/// </summary>
/// <remarks>
/// <para>
/// The desktop's awareness prefilters and navigates on that metadata alone and reads whole
/// resources on demand, so keeping every visible resource's entire state attached is an
/// unbounded cost; Kubernetes' partial-metadata media type sizes the cost of holding the
/// awareness of a resource by its metadata rather than by its configuration.
/// </para>
/// <para>
/// The wire-event adapter retains the resource version alongside each event so the application
/// resumes from a durable version without having to know anything about wire data.
/// </para>
/// </remarks>
internal static class ResourceMetadata
{
    /// <summary>
    /// The plain application/json fallback lets a server without the partial-metadata form still
    /// answer; SnapshotOf reads only metadata either way.
    /// </summary>
    private const string ListAccepted =
        "application/json;as=PartialObjectMetadataList;g=meta.k8s.io;v=v1, application/json";

    private const string WatchAccepted =
        "application/json;as=PartialObjectMetadata;g=meta.k8s.io;v=v1, application/json";

    /// <summary>Lists a page of the metadata of every resource of a kind.</summary>
    public static async Task<ResourcePage> ReadAsync(IKubernetes client, ResourceKind kind, string? space,
        int limit, string? from, CancellationToken token, string? name = null, string? labels = null)
    {
        // The request is built by hand so that every kind, custom ones too, is asked for in the
        // one partial-metadata shape and read as JSON by the mapper that makes snapshots.
        var query = "limit=" + limit.ToString(CultureInfo.InvariantCulture);
        if (labels is not null)
        {
            // Escaped because selectors contain '=', ',' and '!' that would otherwise break the
            // query string.
            query += "&labelSelector=" + Uri.EscapeDataString(labels);
        }

        if (from is not null)
        {
            query += "&continue=" + Uri.EscapeDataString(from);
        }

        if (name is not null)
        {
            // One resource, answered as the page it is read as — one item, only that resource's
            // metadata crossing the wire.
            query += "&fieldSelector=" + Uri.EscapeDataString("metadata.name=" + name);
        }

        // The cast throws for any IKubernetes that is not the concrete client, since its
        // HttpClient, BaseUri and Credentials are needed here.
        var cluster = (k8s.Kubernetes)client;
        using var request = await RequestAsync(cluster, kind, space, query, ListAccepted, token).ConfigureAwait(false);
        using var response = await cluster.HttpClient.SendAsync(request, token).ConfigureAwait(false);
        var body = await response.Content.ReadAsStringAsync(token).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            // The body is kept on the exception so the server's Status message reaches the caller.
            throw new HttpOperationException($"The listing of the metadata of {kind.Name} answered {(int)response.StatusCode}.")
            {
                Response = new(response, body),
            };
        }

        using var document = JsonDocument.Parse(body);
        var list = document.RootElement;

        var snapshots = list.TryGetProperty("items", out var items) && items.ValueKind == JsonValueKind.Array
            ? items.EnumerateArray().Select(SnapshotOf).ToList<ResourceSnapshot>()
            : [];

        // A missing list metadata gives a default element, which TextOf answers with null for
        // every field.
        var metadata = list.TryGetProperty("metadata", out var page) ? page : default;
        return new()
        {
            Items = snapshots,
            Continue = TextOf(metadata, "continue") is { Length: > 0 } next ? next : null,
            Version = TextOf(metadata, "resourceVersion") is { Length: > 0 } version ? version : null,
        };
    }

    /// <summary>Watches the metadata of the resources of a kind from a version, as partial-metadata events.</summary>
    public static IAsyncEnumerable<ResourceEvent> WatchAsync(IKubernetes client, ResourceKind kind, string? space,
        string? name, string? version, Func<Exception, bool> lost, CancellationToken token) =>
        LeanWatches.ReadAsync(client, kind, space, Watch(version, name is null ? null : "metadata.name=" + name, null), lost, token);

    /// <summary>
    /// The watch a kind of resource gets asked for with, from a version, answered in the metadata
    /// only shape the rest of this library reads — narrowed by fields and labels when given.
    /// </summary>
    internal static LeanWatch Watch(string? version, string? fields, string? labels) => new()
    {
        Accepted = WatchAccepted,
        Version = version,
        Fields = fields,
        Labels = labels,
        Read = (change, resource, _) => ValueTask.FromResult(change == ResourceEventKind.Bookmark
            ? ResourceEvent.Bookmark(LeanWatches.VersionOf(resource))
            : ResourceEvent.Changed(change, SnapshotOf(resource), LeanWatches.VersionOf(resource))),
    };

    internal static async Task<HttpRequestMessage> RequestAsync(k8s.Kubernetes kubernetes, ResourceKind kind,
        string? space, string query, string accepted, CancellationToken token)
    {
        // A flat request rather than a typed one: the API is asked for the metadata of every
        // resource and nothing else, and the metadata alone names what the desktop then
        // refetches in full on demand.
        var request = new HttpRequestMessage(HttpMethod.Get,
            new Uri(kubernetes.BaseUri, PathOf(kind, space) + "?" + query));
        // Added without validation because the header carries parameters such as "as=" that typed
        // header parsing could reject.
        request.Headers.TryAddWithoutValidation("Accept", accepted);

        if (kubernetes.Credentials is { } credentials)
        {
            // Applies the configured authentication, such as a bearer token, since this request
            // bypasses the typed client that would do it.
            await credentials.ProcessHttpRequestAsync(request, token);
        }

        return request;
    }

    internal static string PathOf(ResourceKind kind, string? space)
    {
        // The core group has an empty name and lives under "api/"; every other group lives under
        // "apis/group/".
        var group = kind.Group.Length == 0 ? "api/" + kind.Version : "apis/" + kind.Group + "/" + kind.Version;

        // A null namespace, or a cluster-scoped kind, lists across the whole cluster.
        return kind.IsNamespaced && space is not null
            ? $"{group}/namespaces/{Uri.EscapeDataString(space)}/{kind.Plural}"
            : $"{group}/{kind.Plural}";
    }

    internal static MetadataSnapshot SnapshotOf(JsonElement resource)
    {
        var metadata = resource.ValueKind == JsonValueKind.Object && resource.TryGetProperty("metadata", out var field)
            ? field
            : default;

        // A missing name becomes empty and a missing or unparsable creation time becomes the Unix
        // epoch, so a snapshot is always built.
        return new()
        {
            Name = TextOf(metadata, "name") ?? string.Empty,
            Namespace = TextOf(metadata, "namespace"),
            CreatedAt = InstantOf(TextOf(metadata, "creationTimestamp")) ?? DateTimeOffset.UnixEpoch,
            IsTerminating = TextOf(metadata, "deletionTimestamp") is not null,
        };
    }

    private static string? TextOf(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var field)
            && field.ValueKind == JsonValueKind.String
                ? field.GetString()
                : null;

    /// <summary>
    /// AssumeUniversal treats a timestamp without an offset as UTC; null or unparsable text gives
    /// null.
    /// </summary>
    private static DateTimeOffset? InstantOf(string? text) =>
        DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var value)
            ? value
            : null;
}
