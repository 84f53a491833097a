/*
 * Provides the read side of the cluster gateway: paged listings, watches, single raw reads, type
 * discovery, schema lookup and selector reads. Listings run through `PagedAsync` with a
 * `PageReader` delegate, so every listing shares one loop over limit and continue tokens and one
 * cap. Watches return async streams, and an unopened context yields a stream of a single failed
 * event. Raw reads go through `SendAsync`, which builds requests on `PathOf` paths, signs them
 * with the client's credentials and throws `HttpOperationException` for non-2xx answers. Because
 * of that, `Answered` and `ErrorOf` treat raw and typed failures alike, and the pod operations use
 * these same helpers.
 */
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.Json;
using k8s;
using k8s.Autorest;
using ZenvoMex.Application.Resources;
using ZenvoMex.Domain.Resources;
using Jalronor.Sdk.Domain;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>The gateway's reads: listings paged to the listing limits, watches, single resources and discovery.</summary>
internal sealed partial class ClusterGateway
{
    /// <summary>One page of whichever reader a listing uses.</summary>
    private delegate Task<ResourcePage> PageReader(IKubernetes client, int limit, string? from, CancellationToken token);

    /// <summary>
    /// Lists a kind filtered by an optional label selector, one `ResourcePages` page at a time.
    /// </summary>
    public Task<ResourceListing> ListAsync(string context, ResourceKind kind, string? @namespace, string? labels, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(kind);
        return PagedAsync(context, kind, (client, limit, from, token) =>
            ResourcePages.ReadAsync(client, kind, @namespace, labels, limit, from, token), cancellationToken);
    }

    /// <summary>
    /// Lists only the kind's metadata, with `name` passed through to the metadata reader.
    /// </summary>
    public Task<ResourceListing> ListMetadataAsync(string context, ResourceKind kind, string? @namespace, string name, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(kind);
        return PagedAsync(context, kind, (client, limit, from, token) =>
            ResourceMetadata.ReadAsync(client, kind, @namespace, limit, from, token, name), cancellationToken);
    }

    /// <summary>
    /// Lists pods in the lean form `PodStates` reads, under the same paging and cap.
    /// </summary>
    public Task<ResourceListing> ListPodStatesAsync(string context, string? @namespace, CancellationToken cancellationToken) =>
        PagedAsync(context, ResourceKinds.Pods, (client, limit, from, token) =>
            PodStates.ReadAsync(client, @namespace, limit, from, token), cancellationToken);

    /// <summary>
    /// Watches pods from `version` on, and `Lost` is bound to this call's token for the watch to
    /// judge its failures with.
    /// </summary>
    public IAsyncEnumerable<ResourceEvent> WatchPodStatesAsync(string context, string? @namespace, string version, CancellationToken cancellationToken)
    {
        if (ClientOf(context) is not { } client)
        {
            return NotOpenAsync(context);
        }

        // A pod redelivered with the same phase and containers moves only the version on.
        return SettledWatches.Of(
            LeanWatches.ReadAsync(client, ResourceKinds.Pods, @namespace, PodStates.Watch(version), failure => Lost(failure, cancellationToken), cancellationToken),
            snapshot => PodState.Of((PodSnapshot)snapshot),
            cancellationToken);
    }

    /// <summary>
    /// Watches a kind from `version` on, narrowed to one object when `name` is given and to
    /// `labels` when they are given.
    /// </summary>
    public IAsyncEnumerable<ResourceEvent> WatchAsync(string context, ResourceKind kind, string? @namespace, string? name, string? labels, string version, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(kind);
        if (ClientOf(context) is not { } client)
        {
            return NotOpenAsync(context);
        }

        // A name turns into a field selector, so "web" becomes "metadata.name=web", and no name
        // means no field selector.
        var selector = name is null ? null : "metadata.name=" + name;
        // The kinds read raw are watched raw; the catalogue's typed kinds through their typed watch.
        return ResourceWatches.LeanOf(client, kind, selector!, labels!, version) is { } lean
            ? LeanWatches.ReadAsync(client, kind, @namespace, lean, failure => Lost(failure, cancellationToken), cancellationToken)
            : WatchAsync(client, kind, @namespace!, selector, labels, version, cancellationToken);
    }

    /// <summary>
    /// Watches only metadata, or yields the one not-open event.
    /// </summary>
    public IAsyncEnumerable<ResourceEvent> WatchMetadataAsync(string context, ResourceKind kind, string? @namespace, string? name, string version, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(kind);
        return ClientOf(context) is { } client
            ? ResourceMetadata.WatchAsync(client, kind, @namespace, name, version, failure => Lost(failure, cancellationToken), cancellationToken)
            : NotOpenAsync(context);
    }

    /// <summary>
    /// Watches a single named object's manifest from `version` on.
    /// </summary>
    public IAsyncEnumerable<ResourceEvent> WatchManifestAsync(string context, ResourceKind kind, string? @namespace, string name, string version, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(kind);
        ArgumentNullException.ThrowIfNull(name);
        return ClientOf(context) is { } client
            ? LeanWatches.ReadAsync(client, kind, @namespace, ManifestWatches.Watch(name, version), failure => Lost(failure, cancellationToken), cancellationToken)
            : NotOpenAsync(context);
    }

    /// <summary>
    /// Delegates to the type overload below, so both overloads read the same raw path.
    /// </summary>
    public Task<ResourceReading> ReadAsync(string context, ResourceKind kind, string? @namespace, string name, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(kind);
        return ReadAsync(context, kind.Type, @namespace, name, cancellationToken);
    }

    /// <summary>
    /// Fetches one object as raw JSON and derives three things from it: its YAML, its resource
    /// version and what `ManifestWatches` reads as declared.
    /// </summary>
    public async Task<ResourceReading> ReadAsync(string context, ResourceType type, string? @namespace, string name, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(type);
        ArgumentNullException.ThrowIfNull(name);
        if (ClientOf(context) is not { } client)
        {
            return ResourceReading.Failed(ResourceErrors.Failed(type, NotOpen(context)));
        }

        try
        {
            var resource = await SendAsync(client, HttpMethod.Get, PathOf(type, @namespace, name), null, null, cancellationToken);
            return ResourceReading.Read(ManifestYaml.Of(resource), LeanWatches.VersionOf(resource), ManifestWatches.DeclaredOf(resource));
        }
        catch (Exception failure) when (Answered(failure, cancellationToken))
        {
            return ResourceReading.Failed(ErrorOf(type, failure));
        }
    }

    /// <summary>
    /// Finds a kind's resource type by asking the cluster which resources the group version serves.
    /// </summary>
    public async Task<ResourceTypeDiscovery> DiscoverAsync(string context, string? apiVersion, string? kind, CancellationToken cancellationToken)
    {
        // The unknown-type result is built once here and returned on every path that finds
        // nothing.
        var unknown = ResourceTypeDiscovery.Failed(ResourceErrors.UnknownType(apiVersion ?? string.Empty, kind ?? string.Empty));
        if (string.IsNullOrWhiteSpace(apiVersion) || string.IsNullOrWhiteSpace(kind) || ClientOf(context) is not { } client)
        {
            return unknown;
        }

        // Splits the group from the version: "apps/v1" gives group "apps" and version "v1". "v1"
        // has no slash, so the index is -1, the group is empty and the version is the whole of
        // "v1".
        var slash = apiVersion.IndexOf('/', StringComparison.Ordinal);
        var group = slash < 0 ? string.Empty : apiVersion[..slash];
        var version = apiVersion[(slash + 1)..];
        try
        {
            // The group version's own resource list names each kind's plural and scope; a
            // sub-resource ("deployments/scale") is no kind of its own.
            var list = await SendAsync(client, HttpMethod.Get, group.Length == 0 ? "api/" + version : "apis/" + apiVersion, null, null, cancellationToken);
            // A body with no resources array finds nothing and falls through to the unknown
            // result.
            if (list.TryGetProperty("resources", out var resources) && resources.ValueKind == JsonValueKind.Array)
            {
                foreach (var resource in resources.EnumerateArray())
                {
                    // The first entry whose kind matches exactly, with an ordinal, case-sensitive
                    // comparison, and that has a non-empty plural without a slash, wins.
                    if (LeanWatches.TextOf(resource, "kind") == kind
                        && LeanWatches.TextOf(resource, "name") is { Length: > 0 } plural
                        && !plural.Contains('/', StringComparison.Ordinal))
                    {
                        // The type is namespaced only when `namespaced` is a JSON true, so a
                        // missing or false value makes it cluster-scoped.
                        return ResourceTypeDiscovery.Found(new ResourceType
                        {
                            Group = group,
                            Version = version,
                            Kind = kind,
                            Plural = plural,
                            IsNamespaced = resource.TryGetProperty("namespaced", out var scoped) && scoped.ValueKind == JsonValueKind.True,
                        });
                    }
                }
            }
        }
        catch (Exception failure) when (Answered(failure, cancellationToken))
        {
            // A group version the cluster does not serve, or will not say, serves no kind.
        }

        // Reached when no entry matched or when the cluster answered with a failure.
        return unknown;
    }

    /// <summary>
    /// Takes two requests: first the OpenAPI v3 index, then the one document the index points to
    /// for the type's group version.
    /// </summary>
    public async Task<ManifestSchemaReading> ReadSchemaAsync(string context, ResourceType type, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(type);
        if (ClientOf(context) is not { } client)
        {
            return ManifestSchemaReading.Failed(ResourceErrors.Failed(type, NotOpen(context)));
        }

        try
        {
            // The OpenAPI v3 index names one document per group version, at the address it gives.
            var index = await SendAsync(client, HttpMethod.Get, "openapi/v3", null, null, cancellationToken);
            // The index key follows the API path form: "apps/v1" becomes "apis/apps/v1", and the
            // core "v1" becomes "api/v1".
            var key = type.Group.Length == 0 ? "api/" + type.Version : "apis/" + type.Group + "/" + type.Version;
            if (index.TryGetProperty("paths", out var paths) && paths.ValueKind == JsonValueKind.Object
                && paths.TryGetProperty(key, out var entry)
                && LeanWatches.TextOf(entry, "serverRelativeURL") is { Length: > 0 } address)
            {
                // The address is split at '?' so `SendAsync` can append the query itself. The
                // leading '/' is trimmed because a rooted path resolved against `BaseUri` would
                // replace any path the base already has.
                var query = address.IndexOf('?', StringComparison.Ordinal);
                var document = await SendAsync(client, HttpMethod.Get,
                    (query < 0 ? address : address[..query]).TrimStart('/'), query < 0 ? null : address[(query + 1)..], null, cancellationToken);
                // A document that does not describe the kind falls through to the not-found result
                // below.
                if (OpenApiSchemas.Of(document, type.Group, type.Version, type.Kind) is { } schema)
                {
                    return ManifestSchemaReading.Read(schema);
                }
            }

            return ManifestSchemaReading.Failed(ResourceErrors.NotFound(type, $"The cluster's documents describe no {type.Kind} in {type.ApiVersion}."));
        }
        catch (Exception failure) when (Answered(failure, cancellationToken))
        {
            return ManifestSchemaReading.Failed(ErrorOf(type, failure));
        }
    }

    /// <summary>
    /// Reads an object's `spec.selector` as a selector string, for the kinds whose selector chooses
    /// pods.
    /// </summary>
    public async Task<SelectorReading> ReadSelectorAsync(string context, ResourceType type, string? @namespace, string name, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(type);
        ArgumentNullException.ThrowIfNull(name);
        if (ClientOf(context) is not { } client)
        {
            return SelectorReading.Failed(ResourceErrors.Failed(type, NotOpen(context)));
        }

        try
        {
            var resource = await SendAsync(client, HttpMethod.Get, PathOf(type, @namespace, name), null, null, cancellationToken);
            // The selector is read first as a label selector and then as a plain label map. A
            // plain map keeps only string values and joins them sorted by name, so
            // {"tier":"web","app":"x"} gives "app=x,tier=web".
            var selector = resource.TryGetProperty("spec", out var spec) && spec.ValueKind == JsonValueKind.Object
                && spec.TryGetProperty("selector", out var declared)
                    ? LabelSelectors.Of(declared) ?? PlainSelectorOf(declared)
                    : null;
            // An object with no spec or no usable selector is a failure that says it selects no
            // pods.
            return selector is null
                ? SelectorReading.Failed(ResourceErrors.Failed(type, $"The {type.Kind} '{name}' selects no pods."))
                : SelectorReading.Read(selector);
        }
        catch (Exception failure) when (Answered(failure, cancellationToken))
        {
            return SelectorReading.Failed(ErrorOf(type, failure));
        }
    }

    /// <summary>A listing of <paramref name="kind"/>, page after page until the last or the listing cap.</summary>
    private async Task<ResourceListing> PagedAsync(string context, ResourceKind kind, PageReader read, CancellationToken cancellationToken)
    {
        // An unopened context fails the whole listing before any page is asked for.
        if (ClientOf(context) is not { } client)
        {
            return ResourceListing.Failed(ResourceErrors.Failed(kind, NotOpen(context)));
        }

        // Items gather across pages, and `from` carries the continue token, which is null for the
        // first page.
        var items = new List<ResourceSnapshot>();
        string? version = null;
        string? from = null;
        try
        {
            do
            {
                // Each page asks for no more than what is left under the cap. With a page size of
                // 500 and 1,800 of a 2,000 cap held, the next request asks for 200.
                var page = await read(client, Math.Min(Listing.PageSize, Listing.Cap - items.Count), from, cancellationToken);
                items.AddRange(page.Items);
                // The first page's version is the listing's: the later pages continue its snapshot.
                version ??= page.Version;
                // A null continue token from the server ends the loop, as does reaching the cap.
                from = page.Continue;
            }
            while (from is not null && items.Count < Listing.Cap);
        }
        catch (Exception failure) when (Answered(failure, cancellationToken))
        {
            // On a collection, 404 means the cluster does not serve the kind, so it maps to
            // `NotServed` and not to `NotFound` as in `ErrorOf`. Failures that are not HTTP
            // failures report their innermost message.
            return ResourceListing.Failed(failure is HttpOperationException { Response.StatusCode: var status } refused
                ? status switch
                {
                    HttpStatusCode.Forbidden => ResourceErrors.Forbidden(kind, Said(refused)),
                    HttpStatusCode.NotFound => ResourceErrors.NotServed(kind, Said(refused)),
                    _ => ResourceErrors.Failed(kind, Said(refused)),
                }
                : ResourceErrors.Failed(kind, Innermost(failure).Message));
        }

        // More behind the cap is a listing cut short, not a failure.
        return ResourceListing.Listed(items, from is not null, version);
    }

    /// <summary>The one event of a watch on a context that is not open.</summary>
    private static async IAsyncEnumerable<ResourceEvent> NotOpenAsync(string context)
    {
        // Nothing runs until the stream is enumerated, and the failed event then comes out as the
        // only item.
        await Task.CompletedTask;
        yield return ResourceEvent.Failed(NotOpen(context));
    }

    /// <summary>Whether a failure is the cluster's answer or its going away, which a call reports, rather than a fault.</summary>
    private static bool Answered(Exception failure, CancellationToken cancellationToken) =>
        failure is HttpOperationException or JsonException || Lost(failure, cancellationToken);

    /// <summary>The error a failed call on a resource of <paramref name="type"/> is reported as.</summary>
    private static Error ErrorOf(ResourceType type, Exception failure) => failure switch
    {
        HttpOperationException { Response.StatusCode: HttpStatusCode.Forbidden } refused => ResourceErrors.Forbidden(type, Said(refused)),
        HttpOperationException { Response.StatusCode: HttpStatusCode.NotFound } missing => ResourceErrors.NotFound(type, Said(missing)),
        HttpOperationException other => ResourceErrors.Failed(type, Said(other)),
        _ => ResourceErrors.Failed(type, Innermost(failure).Message),
    };

    /// <summary>The API path of a kind's collection, or of one resource and its sub-resource.</summary>
    private static string PathOf(ResourceType type, string? @namespace, string? name = null, string? sub = null)
    {
        // The group prefix follows the API path form: the core group "v1" gives "api/v1", and
        // "apps/v1" gives "apis/apps/v1".
        var group = type.Group.Length == 0 ? "api/" + type.Version : "apis/" + type.Group + "/" + type.Version;
        // The namespace and the name are URI-escaped. A namespaced deployment in "a b" lives under
        // "apis/apps/v1/namespaces/a%20b/deployments".
        var path = type.IsNamespaced
            ? $"{group}/namespaces/{Uri.EscapeDataString(SpaceOf(@namespace))}/{type.Plural}"
            : $"{group}/{type.Plural}";
        if (name is not null)
        {
            path += "/" + Uri.EscapeDataString(name);
        }

        // The sub-resource, such as "scale", is appended as given, without escaping.
        return sub is null ? path : path + "/" + sub;
    }

    /// <summary>
    /// One request to the API server, its answer read as JSON; an answer other than 2xx is thrown
    /// the way the typed client throws it.
    /// </summary>
    private static async Task<JsonElement> SendAsync(IKubernetes client, HttpMethod method, string path, string? query, HttpContent? content, CancellationToken cancellationToken)
    {
        // The cast needs the concrete `k8s.Kubernetes` client, and any other `IKubernetes`
        // implementation throws `InvalidCastException` here.
        var kubernetes = (k8s.Kubernetes)client;
        using var request = new HttpRequestMessage(method, new Uri(kubernetes.BaseUri, query is null ? path : path + "?" + query)) { Content = content };
        request.Headers.TryAddWithoutValidation("Accept", "application/json");
        // The client's credentials add their authorization to the request, and a client without
        // credentials sends it unsigned.
        if (kubernetes.Credentials is { } credentials)
        {
            await credentials.ProcessHttpRequestAsync(request, cancellationToken).ConfigureAwait(false);
        }

        using var response = await kubernetes.HttpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        // The body is read before the status check so that a failure carries it as the wrapped
        // response's content.
        var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            // Failing with the typed client's exception type lets `Answered` and `ErrorOf` map raw
            // requests the same way as typed calls.
            throw new HttpOperationException($"{method} {path} answered {(int)response.StatusCode}.")
            {
                Response = new HttpResponseMessageWrapper(response, body),
            };
        }

        // The root is cloned because the document is disposed on return. An empty or non-JSON body
        // throws `JsonException`, which `Answered` accepts.
        using var document = JsonDocument.Parse(body);
        return document.RootElement.Clone();
    }

    /// <summary>A service's selector: a plain map of labels.</summary>
    private static string? PlainSelectorOf(JsonElement selector) =>
        selector.ValueKind == JsonValueKind.Object
            && selector.EnumerateObject().Where(label => label.Value.ValueKind == JsonValueKind.String).ToList() is { Count: > 0 } labels
            ? string.Join(',', labels.OrderBy(label => label.Name, StringComparer.Ordinal).Select(label => label.Name + "=" + label.Value.GetString()))
            : null;
}
