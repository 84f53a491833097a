using System.Globalization;
using System.Text;
using System.Text.Json;
using k8s;
using k8s.Autorest;
using ZenvoMex.Application.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>
/// The lean twins of <see cref="ResourceMetadata"/>: the same asks (the listing of a resource,
/// mapped to <see cref="ResourceSnapshot"/>s) answered from the server's own columnar answer —
/// one thin row per resource — rather than from the full objects. What stays first-party is the
/// one column the server computes for you (<c>Data</c>, on the kinds that have one) and the
/// row's own metadata — name, namespace, timestamps, whether it is being deleted — read from
/// its embedded partial object.
/// </summary>
internal static class ResourceTables
{
    /// <summary>The Table as first, the endpoint's own JSON fallback after it.</summary>
    private const string Accepted = "application/json;as=Table;g=meta.k8s.io;v=v1, application/json";

    /// <summary>The one column of an answer first-party code goes looking for.</summary>
    private const string TheKeys = "Data";

    /// <summary>
    /// One frame of the listing, on the keyed projection: a <c>Table</c> for the kinds the
    /// server can total (rows carrying their embedded metadata and their key count),
    /// or the endpoint's own JSON for a kind that has no Table, mapped the keyed way.
    /// Either way a list of <see cref="KeyedSnapshot"/>s.
    /// </summary>
    public static async Task<ResourcePage> ReadKeyedAsync(
        IKubernetes client, ResourceKind kind, string? space, string? labels,
        int limit, string? from, CancellationToken token)
    {
        // Limit is written with the invariant culture so that the query never picks up
        // culture-specific digits.
        var query = new StringBuilder("limit=").Append(

            limit.ToString(CultureInfo.InvariantCulture));
        // The continue token and selector are escaped because either may hold characters such as
        // '=', ',' or '&' that would otherwise split the query.
        if (from is not null) { query.Append("&continue=").Append(Uri.EscapeDataString(from)); }
        if (labels is not null) { query.Append("&labelSelector=").Append(Uri.EscapeDataString(labels)); }
        // The cast needs the concrete client, since the request is sent through its HttpClient
        // with a custom Accept header; any other IKubernetes implementation throws here.
        var http = (k8s.Kubernetes)client;
        using var request = await ResourceMetadata.RequestAsync(
            http, kind, space, query.ToString(), Accepted, token).ConfigureAwait(false);
        // Headers-read completion lets the body be streamed into the parser rather than buffered
        // first.
        using var response = await http.HttpClient
            .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            // The body is read in full before throwing so that the server's error text travels
            // with the exception.
            var told = await response.Content.ReadAsStringAsync(token).ConfigureAwait(false);
            // Wrapped the way the typed client reports a failed call, with the server's answer attached.
            throw new HttpOperationException($"The listing of {kind.Name} answered {(int)response.StatusCode}.")
            {
                Response = new HttpResponseMessageWrapper(response, told)
            };
        }

        await using var stream = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false);
        // The whole body is parsed before anything is read, because the Table or list shape is
        // only known from its "kind".
        using var answer = await JsonDocument.ParseAsync(stream, cancellationToken: token)
            .ConfigureAwait(false);
        var root = answer.RootElement;
        var meta = root.TryGetProperty("metadata", out var m) ? m : default;
        // The continue token and version become null when empty, so an empty string never reads as
        // a further page.
        return new ResourcePage
        {
            Items = TextOf(root, "kind") == "Table" ? RowsOf(root) : ItemsOf(root, kind),
            Continue = TextOf(meta, "continue") is { Length: > 0 } next ? next : null,
            Version = TextOf(meta, "resourceVersion") is { Length: > 0 } version ? version : null
        };
    }

    /// <summary>
    /// The <see cref="LeanWatch"/> a watch of <paramref name="kind"/> starts from on the keyed
    /// projection: each live event carries the one Table row of its object (itself a <c>Table</c>),
    /// decoded the same two ways a listing is. The "Data" column's position is taken from
    /// whichever event names it and carried across the ones that follow.
    /// </summary>
    public static LeanWatch WatchKeyed(ResourceKind kind, string version, string? fields, string? labels)
    {
        // Starts at -1 so that rows are counted as zero until an event names the "Data" column; a
        // later event without column definitions keeps the last position found.
        var keysColumn = -1;
        return new LeanWatch
        {
            Accepted = Accepted, Version = version, Fields = fields, Labels = labels,
            Read = (change, resource, _) =>
            {
                // An answer that is not a Table is the endpoint's plain JSON, so the object is
                // counted in full the way a listing's items are.
                if (TextOf(resource, "kind") != "Table")
                {
                    return change == ResourceEventKind.Bookmark
                        ? ValueTask.FromResult(ResourceEvent.Bookmark(LeanWatches.VersionOf(resource)))
                        : ValueTask.FromResult(ResourceEvent.Changed(change, WholeOf(resource, kind),
                            LeanWatches.VersionOf(resource)));
                }
                var position = KeysColumnOf(resource);
                if (position >= 0) { keysColumn = position; }
                // Only the first row is read, since a watch event's Table carries the one row of
                // its object; an empty or missing rows array leaves the row undefined and the
                // event becomes a bookmark.
                var row = resource.TryGetProperty("rows", out var rs) && rs.ValueKind == JsonValueKind.Array
                          && rs.GetArrayLength() > 0 ? rs[0] : default;
                var embedded = row.ValueKind == JsonValueKind.Object && row.TryGetProperty("object", out var o)
                    ? o : default;
                // The embedded object's version comes first; the Table's own version is used only
                // when the row has no object to read it from.
                var version = LeanWatches.VersionOf(embedded) ?? LeanWatches.VersionOf(resource);
                return ValueTask.FromResult(change == ResourceEventKind.Bookmark || row.ValueKind != JsonValueKind.Object
                    ? ResourceEvent.Bookmark(version)
                    : ResourceEvent.Changed(change, KeyedOf(embedded, CountedOf(row, keysColumn)), version));
            }
        };
    }

    /// <summary>The rows of a total: each one's metadata and, where it has one, how many keys it holds.</summary>
    private static List<ResourceSnapshot> RowsOf(JsonElement table)
    {
        var keysColumn = KeysColumnOf(table);
        var items = new List<ResourceSnapshot>();
        if (!table.TryGetProperty("rows", out var rows) || rows.ValueKind != JsonValueKind.Array) { return items; }
        foreach (var row in rows.EnumerateArray())
        {
            // A row without an embedded object still yields a snapshot, with an empty name and the
            // epoch as its creation time.
            var obj = row.TryGetProperty("object", out var o) ? o : default;
            items.Add(KeyedOf(obj, CountedOf(row, keysColumn)));
        }
        return items;
    }

    /// <summary>The position of the one column first-party code goes looking for, or -1.</summary>
    private static int KeysColumnOf(JsonElement table)
    {
        var position = -1;
        if (table.TryGetProperty("columnDefinitions", out var columns) && columns.ValueKind == JsonValueKind.Array)
        {
            var i = 0;
            foreach (var column in columns.EnumerateArray())
            {
                // No break, so if two columns share the name, the last one's position wins.
                if (TextOf(column, "name") == TheKeys) { position = i; }
                i++;
            }
        }
        return position;
    }

    /// <summary>
    /// Zero whenever the column is unknown, the row has too few cells, or the cell is not a 32-bit
    /// integer; with keysColumn = 2 and cells ["a", "b", 3], the count is 3.
    /// </summary>
    private static int CountedOf(JsonElement row, int keysColumn)
        => keysColumn >= 0 && row.TryGetProperty("cells", out var cells) && cells.ValueKind == JsonValueKind.Array
           && cells.GetArrayLength() > keysColumn && cells[keysColumn].TryGetInt32(out var counted) ? counted : 0;

    /// <summary>
    /// A full object mapped the keyed way, its data entries counted here
    /// (binary ones too, for config maps).
    /// </summary>
    private static KeyedSnapshot WholeOf(JsonElement item, ResourceKind kind)
        => KeyedOf(item, CountOf(item, "data") + (kind == ResourceKinds.ConfigMaps ? CountOf(item, "binaryData") : 0));

    /// <summary>The endpoint's own JSON, every full item counted its way.</summary>
    private static List<ResourceSnapshot> ItemsOf(JsonElement list, ResourceKind kind)
    {
        var items = new List<ResourceSnapshot>();
        if (!list.TryGetProperty("items", out var all) || all.ValueKind != JsonValueKind.Array) { return items; }
        foreach (var item in all.EnumerateArray()) { items.Add(WholeOf(item, kind)); }
        return items;
    }

    /// <summary>The metadata of one object, plus the keys a total computed for it.</summary>
    private static KeyedSnapshot KeyedOf(JsonElement resource, int keys)
    {
        var meta = resource.ValueKind == JsonValueKind.Object
                   && resource.TryGetProperty("metadata", out var m) ? m : default;
        return new KeyedSnapshot
        {
            Name = TextOf(meta, "name") ?? string.Empty,
            Namespace = TextOf(meta, "namespace"),
            CreatedAt = DateTimeOffset.TryParse(TextOf(meta, "creationTimestamp"), CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out var created) ? created : DateTimeOffset.UnixEpoch,
            IsTerminating = TextOf(meta, "deletionTimestamp") is not null,
            Keys = keys
        };
    }

    /// <summary>How many entries an object holds in one of its data sections, zero when it has none.</summary>
    private static int CountOf(JsonElement element, string name)
        => element.TryGetProperty(name, out var map) && map.ValueKind == JsonValueKind.Object
            ? map.EnumerateObject().Count() : 0;

    /// <summary>A string property, or <c>null</c> when it is absent or not text.</summary>
    private static string? TextOf(JsonElement element, string name)
        => element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value)
           && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
}
