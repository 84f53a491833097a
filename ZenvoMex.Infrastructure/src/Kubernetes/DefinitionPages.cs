/*
 * Lists and watches custom resource definitions cheaply by reading only their metadata, then
 * filling in kind, version and scope from the cluster's aggregated discovery document, which
 * ServedAsync fetches from the apis endpoint. ReadAsync takes a full list instead when a label
 * selector is given or discovery yields nothing. Definitions that discovery does not know are
 * fetched singly through ReadOneAsync. Watch wraps the metadata watch in a reader that keeps state
 * for the life of one stream: the discovery map, read lazily and refreshed when an unknown name
 * appears, and the last snapshot of each name, which is used to describe deletes.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using k8s;
using k8s.Autorest;
using k8s.Models;
using ZenvoMex.Application.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Infrastructure.Kubernetes;

internal static class DefinitionPages
{
    /// <summary>
    /// Asks for v2 aggregated discovery, then v2beta1, then plain JSON; a reply whose kind is not
    /// APIGroupDiscoveryList fails the check in ServedAsync, which then returns null.
    /// </summary>
    private const string TheDiscoveryAccepted = "application/json;g=apidiscovery.k8s.io;v=v2;as=APIGroupDiscoveryList,application/json;g=apidiscovery.k8s.io;v=v2beta1;as=APIGroupDiscoveryList,application/json";
    private const string TheDiscoveryList = "APIGroupDiscoveryList";
    private const string Namespaced = "Namespaced";
    /// <summary>
    /// Kind, version and scope of one served resource, stored under the key "plural.group".
    /// </summary>
    private sealed record ServedResource(string Kind, string Version, bool IsNamespaced);

    /// <summary>
    ///     A page of definitions. Only their metadata is read; the kind, version and scope of each come from the
    ///     server's discovery document. The few that the discovery document does not know about are read one by one.
    /// </summary>
    public static async Task<ResourcePage> ReadAsync(IKubernetes client, string space, string? labels, int limit, string? from, CancellationToken token)
    {
        var kind = ResourceKinds.CustomResourceDefinitions;
        // With a label selector, discovery is skipped; a null from ServedAsync, meaning a failed
        // request or an unexpected body, also leads to the full list below.
        Dictionary<string, ServedResource>? served = labels is null ? await ServedAsync(client, token).ConfigureAwait(false) : null;
        if (served is null)
        {
            // Whole objects are listed with the labels, so each snapshot is built from the
            // complete definition.
            var page = await LeanLists.ReadAsync<V1CustomResourceDefinitionList>(client, kind, null, new LeanPage {Limit = limit, From = from, Labels = labels}, token).ConfigureAwait(false);
            return new ResourcePage
            {
                Items = [.. (page.Items ?? []).Select(ResourceSnapshots.Of)],
                Continue = string.IsNullOrEmpty(page.Metadata?.ContinueProperty) ? null : page.Metadata.ContinueProperty,
                Version = string.IsNullOrEmpty(page.Metadata?.ResourceVersion) ? null : page.Metadata.ResourceVersion
            };
        }

        // Labels are not passed here, since this path runs only when labels is null.
        var metadataPage = await ResourceMetadata.ReadAsync(client, kind, null, limit, from, token).ConfigureAwait(false);
        var equipped = new List<ResourceSnapshot>(metadataPage.Items.Count);
        foreach (var partial in metadataPage.Items)
        {
            // A definition's name is plural.group, the same form as the keys built in ServedAsync.
            if (served.TryGetValue(partial.Name, out var resource))
            {
                equipped.Add(Of(partial, resource));
                continue;
            }

            // Listed by the server but not in its discovery document. It is rare, so it is read on its own.
            var definition = await ReadOneAsync(client, partial.Name, token).ConfigureAwait(false);
            equipped.Add(ResourceSnapshots.Of(definition));
        }

        // The metadata page's continue token and version are kept; only the items are replaced.
        return metadataPage with {Items = equipped};
    }

    public static LeanWatch Watch(IKubernetes client, string version, string? fields, string? labels)
    {
        // What the definitions serve, asked for once a stream.
        Dictionary<string, ServedResource>? served = null;
        // Kept apart from served because served can stay null after a failed read; once asked is
        // set, a failed first read is not repeated.
        var asked = false;
        // Last snapshot seen for each name in this stream, so that a delete can still report kind
        // and version.
        var known = new Dictionary<string, DefinitionSnapshot>(StringComparer.Ordinal);

        // This state is captured by the reader, so each call of Watch starts with its own
        // discovery map and known snapshots.
        return ResourceMetadata.Watch(version, fields, labels) with
        {
            Read = new LeanEventReader(async (change, resource, token) =>
            {
                var reached = LeanWatches.VersionOf(resource);
                // Bookmarks and payloads that are not objects carry only a resource version to
                // advance to.
                if (change == ResourceEventKind.Bookmark || resource.ValueKind != JsonValueKind.Object)
                {
                    return ResourceEvent.Bookmark(reached);
                }

                var item = ResourceMetadata.SnapshotOf(resource);
                // Non-null only when the event carries a full spec, in which case discovery is not
                // needed.
                var detail = WholeOf(resource, item);

                // An object read as metadata only names no kind or version of its own.
                if (detail is null)
                {
                    // The discovery document is read once a stream.
                    if (!asked)
                    {
                        served = await ServedAsync(client, token).ConfigureAwait(false);
                        asked = true;
                    }

                    // A definition the document does not know yet is looked for again, so that a definition
                    // made while the stream is open is not read as a type the server does not know.
                    if (served is not null && change != ResourceEventKind.Deleted && !served.ContainsKey(item.Name))
                    {
                        // If the re-read fails, the previous map is kept rather than lost.
                        served = await ServedAsync(client, token).ConfigureAwait(false) ?? served;
                    }

                    if (served is not null && served.TryGetValue(item.Name, out var servedResource))
                    {
                        detail = Of(item, servedResource);
                    }
                    else if (change == ResourceEventKind.Deleted)
                    {
                        // The delete names nothing else. What the definition was is whatever the watch last saw.
                        detail = known.GetValueOrDefault(item.Name) ?? Of(item, new ServedResource(string.Empty, string.Empty, false));
                    }
                    else
                    {
                        // Only a definition the server has not finished accepting takes this turn.
                        try
                        {
                            var whole = await ReadOneAsync(client, item.Name, token).ConfigureAwait(false);
                            // The cast throws InvalidCastException if ResourceSnapshots.Of returns
                            // some other snapshot type.
                            detail = (DefinitionSnapshot) ResourceSnapshots.Of(whole);
                        }
                        catch (HttpOperationException exception) when (exception.Response.StatusCode == HttpStatusCode.NotFound)
                        {
                            // The definition vanished before it could be read, so the event only
                            // advances the stream's version and reports no object.
                            return ResourceEvent.Bookmark(reached);
                        }
                    }
                }

                // A delete drops the name, so a later definition of the same name is not described
                // by stale data.
                if (change == ResourceEventKind.Deleted)
                {
                    known.Remove(item.Name);
                }
                else
                {
                    known[item.Name] = detail;
                }

                return ResourceEvent.Changed(change, detail, reached);
            })
        };
    }

    /// <summary>
    /// Builds a snapshot from metadata plus discovery. For example "widgets.example.com" has its
    /// first dot at 7, giving plural "widgets" and group "example.com"; only the first dot splits.
    /// </summary>
    private static DefinitionSnapshot Of(ResourceSnapshot item, ServedResource resource)
    {
        // A definition's name is its plural and its group, joined by a dot.
        var dot = item.Name.IndexOf('.', StringComparison.Ordinal);
        var separator = Math.Max(dot, 0);
        return new DefinitionSnapshot
        {
            Name = item.Name,
            Group = item.Name[Math.Min(separator + 1, item.Name.Length)..],
            Kind = resource.Kind,
            Plural = item.Name[..separator],
            Version = resource.Version,
            IsNamespaced = resource.IsNamespaced,
            CreatedAt = item.CreatedAt,
            IsTerminating = item.IsTerminating
        };
    }

    /// <summary>
    /// Returns null unless the event has a spec object holding names and a non-empty versions
    /// array, which is what tells a full object from a metadata-only one.
    /// </summary>
    private static DefinitionSnapshot? WholeOf(JsonElement resource, ResourceSnapshot item)
    {
        // An object read as metadata only has no spec with names and versions.
        if (!resource.TryGetProperty("spec", out var spec) || spec.ValueKind != JsonValueKind.Object || !spec.TryGetProperty("names", out var names) || !spec.TryGetProperty("versions", out var versions) || versions.ValueKind != JsonValueKind.Array || versions.GetArrayLength() == 0)
        {
            return null;
        }

        // The version presented is the one stored.
        var all = versions.EnumerateArray().ToList();
        // Find returns default(JsonElement) when nothing matches, whose ValueKind is Undefined;
        // the check below relies on that.
        var stored = all.Find(each => each.TryGetProperty("storage", out var flagged) && flagged.ValueKind == JsonValueKind.True);
        // Without a stored version it is the first one still served, and failing that the first one.
        if (stored.ValueKind != JsonValueKind.Object)
        {
            stored = all.Find(each => each.TryGetProperty("served", out var flagged) && flagged.ValueKind == JsonValueKind.True);
        }

        return new DefinitionSnapshot
        {
            Name = item.Name,
            Group = TextOf(spec, "group") ?? string.Empty,
            Kind = TextOf(names, "kind") ?? string.Empty,
            Plural = TextOf(names, "plural") ?? string.Empty,
            Version = TextOf(stored.ValueKind == JsonValueKind.Object ? stored : all[0], "name") ?? string.Empty,
            IsNamespaced = TextOf(spec, "scope") == Namespaced,
            CreatedAt = item.CreatedAt,
            IsTerminating = item.IsTerminating
        };
    }

    /// <summary>
    /// Reads one definition by name, using a field selector on metadata.name with a limit of one.
    /// </summary>
    private static async Task<V1CustomResourceDefinition> ReadOneAsync(IKubernetes client, string name, CancellationToken token)
    {
        var kind = ResourceKinds.CustomResourceDefinitions;
        var page = await LeanLists.ReadAsync<V1CustomResourceDefinitionList>(client, kind, null, new LeanPage {Limit = 1, Fields = "metadata.name=" + name}, token).ConfigureAwait(false);
        // An empty result is turned into an HttpOperationException with a NotFound response, so
        // Watch's catch filter treats it like a 404 from the server.
        return page.Items?.FirstOrDefault() ?? throw new HttpOperationException($"The definition {name} is no longer there.")
        {
            Response = new HttpResponseMessageWrapper(new HttpResponseMessage(HttpStatusCode.NotFound), string.Empty)
        };
    }

    /// <summary>
    ///     What the cluster currently serves, by plural and group, read from its aggregated discovery document.
    /// </summary>
    private static async Task<Dictionary<string, ServedResource>?> ServedAsync(IKubernetes client, CancellationToken token)
    {
        // The casts reach BaseUri, Credentials and HttpClient on the concrete client; any other
        // IKubernetes implementation throws InvalidCastException. "apis" resolves against BaseUri
        // by standard relative URI rules.
        using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(((k8s.Kubernetes) client).BaseUri, "apis"));
        request.Headers.TryAddWithoutValidation("Accept", TheDiscoveryAccepted);
        var credentials = ((k8s.Kubernetes) client).Credentials;
        if (credentials is not null)
        {
            // The request bypasses the generated client methods, so credentials have to be applied
            // by hand.
            await credentials.ProcessHttpRequestAsync(request, token).ConfigureAwait(false);
        }

        // ResponseHeadersRead lets the status be checked before the body is read, and the body is
        // then parsed straight from the stream.
        using var response = await ((k8s.Kubernetes) client).HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            // A failed request returns null instead of throwing, so callers fall back to full
            // reads.
            return null;
        }

        await using var content = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false);
        using var document = await JsonDocument.ParseAsync(content, cancellationToken: token).ConfigureAwait(false);
        var root = document.RootElement;
        if (TextOf(root, "kind") != TheDiscoveryList || !root.TryGetProperty("items", out var groups) || groups.ValueKind != JsonValueKind.Array)
        {
            return null;
        }

        var served = new Dictionary<string, ServedResource>(StringComparer.Ordinal);
        foreach (var group in groups.EnumerateArray())
        {
            // Groups without a name or a versions array contribute nothing.
            var name = group.TryGetProperty("metadata", out var meta) ? TextOf(meta, "name") : null;
            if (string.IsNullOrEmpty(name) || !group.TryGetProperty("versions", out var versions) || versions.ValueKind != JsonValueKind.Array)
            {
                continue;
            }

            foreach (var version in versions.EnumerateArray())
            {
                var versionName = TextOf(version, "version");
                if (versionName is null || !version.TryGetProperty("resources", out var resources) || resources.ValueKind != JsonValueKind.Array)
                {
                    continue;
                }

                foreach (var resource in resources.EnumerateArray())
                {
                    var plural = TextOf(resource, "resource");
                    var kind = resource.TryGetProperty("responseKind", out var responseKind) ? TextOf(responseKind, "kind") : null;
                    if (plural is null || kind is null)
                    {
                        continue;
                    }

                    // TryAdd keeps the first version listed for each plural and group. If
                    // "widgets" in "example.com" appears under v2 and then v1, the key
                    // "widgets.example.com" maps to v2.
                    served.TryAdd(plural + "." + name, new ServedResource(kind, versionName, TextOf(resource, "scope") == Namespaced));
                }
            }
        }

        return served;
    }

    /// <summary>
    /// Yields null for a non-object element, a missing property or a value that is not a string.
    /// </summary>
    private static string? TextOf(JsonElement element, string name) => element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
}
