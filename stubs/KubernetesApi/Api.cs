// Stands in for a Kubernetes API server's REST front: routes /version, discovery, the resource
// paths (by group, version and plural, namespaced or not) and their subresources to the store,
// the pod sessions and the metrics; /openapi/v3 answers from openapi.json.
using System.Text;
using System.Text.Json.Nodes;

namespace KubernetesApi;

/// <summary>
/// Answers each request from its path segments: fixed version, discovery and OpenAPI documents
/// first, then a group, a version and a resource plural, with an optional namespace and name, which
/// are looked up in the store. The request is then passed on to list, watch, create, patch, scale,
/// delete or a pod or metrics subresource. Reads and writes share the store, whose Version feeds
/// list resource versions and watch bookmarks.
/// </summary>
public sealed class Api(Store store, Pods pods, Metrics metrics)
{
    public async Task HandleAsync(HttpContext context)
    {
        var request = context.Request;
        var steps = request.Path.Value!.Split('/', StringSplitOptions.RemoveEmptyEntries);
        string group, version;
        string[] rest;
        switch (steps)
        {
            case ["version"]:
                // The version answer is fixed, whatever is asked, where a real API server reports
                // its own build.
                await JsonAsync(context, 200, new JsonObject { ["major"] = "1", ["minor"] = "31", ["gitVersion"] = "v1.31.0", ["gitCommit"] = "", ["gitTreeState"] = "clean", ["buildDate"] = "2024-08-13T07:28:49Z", ["goVersion"] = "go1.22.5", ["compiler"] = "gc", ["platform"] = "linux/amd64" });
                return;
            case ["api"]:
                await JsonAsync(context, 200, new JsonObject { ["kind"] = "APIVersions", ["versions"] = new JsonArray("v1"), ["serverAddressByClientCIDRs"] = new JsonArray(new JsonObject { ["clientCIDR"] = "0.0.0.0/0", ["serverAddress"] = request.Host.Value }) });
                return;
            case ["apis"]:
                await JsonAsync(context, 200, new JsonObject { ["kind"] = "APIGroupList", ["apiVersion"] = "v1", ["groups"] = new JsonArray(Groups().ToArray<JsonNode?>()) });
                return;
            case ["apis", var named]:
                if (Groups().FirstOrDefault(each => (string?)each["name"] == named) is { } one)
                {
                    one["kind"] = "APIGroup";
                    await JsonAsync(context, 200, one);
                }
                else await StatusAsync(context, 404, "NotFound", "the server could not find the requested resource");
                return;
            case ["openapi", "v3"]:
                // Every document URL carries the same fixed hash query, where the real server puts
                // a hash of each document's content there so that clients can cache by it.
                await JsonAsync(context, 200, new JsonObject { ["paths"] = new JsonObject(OpenApi.Select(each => KeyValuePair.Create(each.Key, (JsonNode?)new JsonObject { ["serverRelativeURL"] = "/openapi/v3/" + each.Key + "?hash=stand-in" }))) });
                return;
            case ["openapi", "v3", .. var path] when OpenApi[string.Join('/', path)] is { } document:
                await JsonAsync(context, 200, document.DeepClone());
                return;
            case ["api", var v, ..]: (group, version, rest) = ("", v, steps[2..]); break;
            case ["apis", var g, var v, ..]: (group, version, rest) = (g, v, steps[3..]); break;
            default:
                await StatusAsync(context, 404, "NotFound", "the server could not find the requested resource");
                return;
        }

        if (rest.Length == 0)
        {
            await ResourcesAsync(context, group, version);
            return;
        }

        string? space = null;
        if (rest is ["namespaces", _, var next, ..] && next is not ("status" or "finalize"))
        {
            space = rest[1];
            rest = rest[2..];
        }

        var kind = store.Find(group, version, rest[0]);
        if (kind is null || kind.Namespaced && space is null && rest.Length > 1 || !kind.Namespaced && space is not null)
        {
            await StatusAsync(context, 404, "NotFound", "the server could not find the requested resource");
            return;
        }

        var name = rest.ElementAtOrDefault(1);
        var sub = rest.ElementAtOrDefault(2);
        if (kind.Group == "metrics.k8s.io")
        {
            if (metrics.Of(kind, version, space, name) is { } measured) await JsonAsync(context, 200, measured);
            else await MissingAsync(context, kind, name!);
            return;
        }

        var method = request.Method;
        switch (sub)
        {
            case "log": await pods.LogAsync(context, space!, name!); return;
            case "exec": await pods.ExecAsync(context, space!, name!); return;
            case "portforward": await pods.ForwardAsync(context, space!, name!); return;
            case "proxy" when kind.Plural == "services": await metrics.ProxyAsync(context, space!, name!, string.Join('/', rest[3..])); return;
            case "scale": await ScaleAsync(context, kind, space, name!); return;
            case null or "status": break;
            default: await StatusAsync(context, 404, "NotFound", "the server could not find the requested resource"); return;
        }

        if (name is null && method == "GET" && request.Query["watch"] is ["true" or "1"]) await WatchAsync(context, kind, version, space);
        else if (name is null && method == "GET") await ListAsync(context, kind, version, space);
        else if (name is null && method == "POST") await CreateAsync(context, kind, space);
        else if (method == "GET" && store.Get(kind, space, name!) is { } found) await JsonAsync(context, 200, Versioned(found, kind, version));
        else if (method == "GET") await MissingAsync(context, kind, name!);
        else if (method is "PATCH" or "PUT") await PatchAsync(context, kind, version, space, name!);
        else if (method == "DELETE") await DeleteAsync(context, kind, space, name!);
        else await StatusAsync(context, 405, "MethodNotAllowed", "the server does not allow this method on the requested resource");
    }

    /// <summary>The OpenAPI v3 documents by group version (openapi.json beside the program): the schemas of a few kinds, enough to validate, describe and complete them.</summary>
    private static readonly JsonObject OpenApi = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "openapi.json")))!.AsObject();

    private IEnumerable<JsonObject> Groups() =>
        store.Kinds().Where(kind => kind.Group.Length > 0).GroupBy(kind => kind.Group).Select(each =>
        {
            var versions = each.SelectMany(kind => kind.Versions).Distinct().Select(v => (JsonNode?)new JsonObject { ["groupVersion"] = each.Key + "/" + v, ["version"] = v }).ToArray();
            return new JsonObject { ["name"] = each.Key, ["versions"] = new JsonArray(versions), ["preferredVersion"] = versions[0]!.DeepClone() };
        });

    private async Task ResourcesAsync(HttpContext context, string group, string version)
    {
        var kinds = store.Kinds().Where(kind => kind.Group == group && kind.Versions.Contains(version)).ToList();
        if (kinds.Count == 0)
        {
            await StatusAsync(context, 404, "NotFound", "the server could not find the requested resource");
            return;
        }

        var resources = new JsonArray();
        foreach (var kind in kinds)
        {
            var verbs = group == "metrics.k8s.io" ? new JsonArray("get", "list") : new JsonArray("create", "delete", "get", "list", "patch", "update", "watch");
            resources.Add(new JsonObject { ["name"] = kind.Plural, ["singularName"] = kind.Name.ToLowerInvariant(), ["namespaced"] = kind.Namespaced, ["kind"] = kind.Name, ["verbs"] = verbs });
            foreach (var sub in kind.Subresources ?? [])
                resources.Add(new JsonObject { ["name"] = kind.Plural + "/" + sub, ["singularName"] = "", ["namespaced"] = kind.Namespaced, ["kind"] = sub == "scale" ? "Scale" : kind.Name, ["verbs"] = new JsonArray("get", "patch", "update") });
        }

        await JsonAsync(context, 200, new JsonObject { ["kind"] = "APIResourceList", ["apiVersion"] = "v1", ["groupVersion"] = kinds[0].ApiVersion(version), ["resources"] = resources });
    }

    private List<JsonObject> Selected(HttpContext context, Kind kind, string? space) =>
        store.List(kind, space).Where(item => Store.Labelled(item, context.Request.Query["labelSelector"]) && Store.Fielded(item, context.Request.Query["fieldSelector"])).ToList();

    private async Task ListAsync(HttpContext context, Kind kind, string version, string? space)
    {
        var query = context.Request.Query;
        var resourceVersion = store.Version.ToString();
        var items = Selected(context, kind, space);
        var from = 0;
        var token = (string?)query["continue"] ?? "";
        var buffer = new byte[token.Length];
        if (token.Length > 0 && !(Convert.TryFromBase64String(token, buffer, out var length) && int.TryParse(Encoding.UTF8.GetString(buffer, 0, length), out from)))
        {
            await StatusAsync(context, 400, "BadRequest", "continue key is not valid");
            return;
        }

        var limit = int.TryParse(query["limit"], out var asked) && asked > 0 ? asked : int.MaxValue;
        var page = items.Skip(from).Take(limit).ToList();
        var metadata = new JsonObject { ["resourceVersion"] = resourceVersion };
        if (from + page.Count < items.Count)
        {
            // The continue key is only the base64 of the next item offset and never expires. A
            // real server's key also pins the list to the first page's resource version, so here
            // objects created or removed between pages shift what later pages hold.
            metadata["continue"] = Convert.ToBase64String(Encoding.UTF8.GetBytes((from + page.Count).ToString()));
            metadata["remainingItemCount"] = items.Count - from - page.Count;
        }

        var accept = context.Request.Headers.Accept.ToString();
        JsonObject list;
        if (accept.Contains("as=Table", StringComparison.Ordinal))
        {
            list = Table(kind, page);
            list["metadata"] = metadata;
        }
        else
        {
            var partial = accept.Contains("as=PartialObjectMetadata", StringComparison.Ordinal);
            list = new JsonObject
            {
                ["kind"] = partial ? "PartialObjectMetadataList" : kind.Name + "List",
                ["apiVersion"] = partial ? "meta.k8s.io/v1" : kind.ApiVersion(version),
                ["metadata"] = metadata,
                ["items"] = new JsonArray(page.Select(item => (JsonNode?)(partial ? Partial(item) : Versioned(item, kind, version))).ToArray()),
            };
        }

        await JsonAsync(context, 200, list);
    }

    /// <summary>Watches: one JSON event per line, flushed, with bookmarks every few seconds when asked.</summary>
    private async Task WatchAsync(HttpContext context, Kind kind, string version, string? space)
    {
        var query = context.Request.Query;
        long? from = query["resourceVersion"] is [{ Length: > 0 } given] && given != "0" ? long.Parse(given) : null;
        var opened = store.Watch(kind, space, from);
        var accept = context.Request.Headers.Accept.ToString();
        var response = context.Response;
        response.ContentType = "application/json";
        await response.StartAsync();
        if (opened is not { } watch)
        {
            await LineAsync(context, "ERROR", new JsonObject { ["kind"] = "Status", ["apiVersion"] = "v1", ["metadata"] = new JsonObject(), ["status"] = "Failure", ["message"] = $"too old resource version: {from}", ["reason"] = "Expired", ["code"] = 410 });
            return;
        }

        using var ending = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted);
        if (int.TryParse(query["timeoutSeconds"], out var seconds) && seconds > 0) ending.CancelAfter(TimeSpan.FromSeconds(seconds));
        var bookmarks = query["allowWatchBookmarks"] is ["true" or "1"];
        try
        {
            foreach (var change in watch.Replay) await SendAsync(change);
            while (!ending.IsCancellationRequested)
            {
                var waiting = watch.Live.WaitToReadAsync(ending.Token).AsTask();
                if (await Task.WhenAny(waiting, Task.Delay(TimeSpan.FromSeconds(5), ending.Token)) != waiting)
                {
                    if (bookmarks)
                        await LineAsync(context, "BOOKMARK", new JsonObject { ["kind"] = kind.Name, ["apiVersion"] = kind.ApiVersion(version), ["metadata"] = new JsonObject { ["resourceVersion"] = store.Version.ToString() } });
                    continue;
                }

                if (!await waiting) break;
                while (watch.Live.TryRead(out var change)) await SendAsync(change);
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            watch.Stop();
        }

        async Task SendAsync(Change change)
        {
            var item = change.Object;
            if (kind.Namespaced && space is not null && (string?)item["metadata"]?["namespace"] != space) return;
            if (!Store.Labelled(item, query["labelSelector"]) || !Store.Fielded(item, query["fieldSelector"])) return;
            JsonObject shown = accept.Contains("as=Table", StringComparison.Ordinal) ? Table(kind, [item])
                : accept.Contains("as=PartialObjectMetadata", StringComparison.Ordinal) ? Partial(item)
                : Versioned(item.DeepClone().AsObject(), kind, version);
            await LineAsync(context, change.Type, shown);
        }
    }

    private static async Task LineAsync(HttpContext context, string type, JsonObject item)
    {
        await context.Response.WriteAsync(new JsonObject { ["type"] = type, ["object"] = item }.ToJsonString() + "\n");
        await context.Response.Body.FlushAsync();
    }

    private async Task CreateAsync(HttpContext context, Kind kind, string? space)
    {
        var item = Patches.Body(await new StreamReader(context.Request.Body).ReadToEndAsync()).AsObject();
        var metadata = (item["metadata"] ??= new JsonObject()).AsObject();
        if (kind.Namespaced) metadata["namespace"] = space ?? (string?)metadata["namespace"] ?? "default";
        if (metadata["name"] is null && (string?)metadata["generateName"] is { } prefix) metadata["name"] = prefix + Guid.NewGuid().ToString("N")[..5];
        if ((string?)metadata["name"] is not { Length: > 0 } name)
        {
            await StatusAsync(context, 422, "Invalid", $"{kind.Name} \"\" is invalid: metadata.name: Required value: name or generateName is required",
                new JsonObject { ["kind"] = kind.Name, ["causes"] = new JsonArray(new JsonObject { ["reason"] = "FieldValueRequired", ["message"] = "Required value: name or generateName is required", ["field"] = "metadata.name" }) });
            return;
        }

        if (kind.Namespaced && store.Get(Store.Builtins[0], null, (string)metadata["namespace"]!) is null)
        {
            await MissingAsync(context, Store.Builtins[0], (string)metadata["namespace"]!);
            return;
        }

        if (store.Get(kind, (string?)metadata["namespace"], name) is not null)
        {
            await StatusAsync(context, 409, "AlreadyExists", $"{Plural(kind)} \"{name}\" already exists", new JsonObject { ["name"] = name, ["group"] = kind.Group, ["kind"] = kind.Plural });
            return;
        }

        var manager = Manager(context);
        if (context.Request.Query["dryRun"] is ["All"])
        {
            metadata["uid"] = Guid.NewGuid().ToString();
            metadata["creationTimestamp"] = DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            item["apiVersion"] = kind.ApiVersion(kind.Versions[0]);
            item["kind"] = kind.Name;
        }
        else
        {
            item = store.Put(kind, item, Patches.Owned(null, item, [], manager));
        }

        await JsonAsync(context, 201, item);
    }

    private async Task PatchAsync(HttpContext context, Kind kind, string version, string? space, string name)
    {
        var request = context.Request;
        var current = store.Get(kind, space, name);
        var stored = current;
        var type = request.Method == "PUT" ? "application/merge-patch+json" : request.ContentType ?? "";
        var applying = type.StartsWith("application/apply-patch", StringComparison.Ordinal);
        if (current is null && !applying)
        {
            await MissingAsync(context, kind, name);
            return;
        }

        var body = await new StreamReader(request.Body).ReadToEndAsync();
        if (request.Method == "PUT")
        {
            var replacement = Patches.Body(body);
            var expected = (string?)replacement["metadata"]?["resourceVersion"];
            if (expected is { Length: > 0 } && expected != (string?)current!["metadata"]!["resourceVersion"])
            {
                await StatusAsync(context, 409, "Conflict", $"Operation cannot be fulfilled on {Plural(kind)} \"{name}\": the object has been modified; please apply your changes to the latest version and try again");
                return;
            }

            current = new JsonObject { ["metadata"] = current!["metadata"]!.DeepClone() };
        }

        // An apply that names a resourceVersion is refused, as by the API server, once the object has moved on.
        if (applying && current is not null && (string?)Patches.Body(body)["metadata"]?["resourceVersion"] is { Length: > 0 } applied
            && applied != (string?)current["metadata"]!["resourceVersion"])
        {
            await StatusAsync(context, 409, "Conflict", $"Operation cannot be fulfilled on {Plural(kind)} \"{name}\": the object has been modified; please apply your changes to the latest version and try again");
            return;
        }

        if (current is null && kind.Namespaced && store.Get(Store.Builtins[0], null, space!) is null)
        {
            await MissingAsync(context, Store.Builtins[0], space!);
            return;
        }

        var manager = Manager(context);
        JsonObject result;
        Dictionary<string, string> owners;
        try
        {
            List<(string Field, string Manager)> conflicts;
            (result, owners, conflicts) = Patches.Apply(current, store.OwnersOf(kind, space, name), type, body, manager, request.Query["force"] is ["true"]);
            if (conflicts.Count > 0 && request.Query["force"] is not ["true"])
            {
                var apiVersion = kind.ApiVersion(version);
                var causes = conflicts.Select(each => (JsonNode?)new JsonObject { ["reason"] = "FieldManagerConflict", ["message"] = $"conflict with \"{each.Manager}\" using {apiVersion}", ["field"] = each.Field }).ToArray();
                var said = string.Join("\n", conflicts.Select(each => $"conflict with \"{each.Manager}\" using {apiVersion}: {each.Field}"));
                await StatusAsync(context, 409, "Conflict", $"Apply failed with {conflicts.Count} conflict{(conflicts.Count == 1 ? "" : "s")}: {said}",
                    new JsonObject { ["name"] = name, ["group"] = kind.Group, ["kind"] = kind.Plural, ["causes"] = new JsonArray(causes) });
                return;
            }
        }
        catch (Exception failure) when (failure is InvalidOperationException or FormatException or ArgumentException or System.Text.Json.JsonException or YamlDotNet.Core.YamlException)
        {
            await StatusAsync(context, 422, "Invalid", failure.Message);
            return;
        }

        var metadata = (result["metadata"] ??= new JsonObject()).AsObject();
        metadata["name"] = name;
        if (kind.Namespaced) metadata["namespace"] = space;
        // What a write of the object itself cannot change: who it is, when it came, and its status;
        // a change of its spec is a new generation.
        var onStatus = request.Path.Value!.EndsWith("/status", StringComparison.Ordinal);
        var generation = (long?)stored?["metadata"]!["generation"] ?? 1;
        metadata["generation"] = !onStatus && stored?["spec"] is { } spec && !JsonNode.DeepEquals(spec, result["spec"]) ? generation + 1 : generation;
        metadata["uid"] = stored?["metadata"]!["uid"]?.DeepClone();
        metadata["creationTimestamp"] = stored?["metadata"]!["creationTimestamp"]?.DeepClone();
        if (stored?["status"] is { } status && !onStatus) result["status"] = status.DeepClone();
        if (stored is null)
        {
            metadata["uid"] = Guid.NewGuid().ToString();
            metadata["creationTimestamp"] = DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
        }

        // The reply and the stored object already show the settled status from this same write. A
        // real API server stores the write as sent and leaves status to controllers that catch up
        // later.
        Settle(result);
        if (request.Query["dryRun"] is not ["All"]) result = store.Put(kind, result, owners);
        await JsonAsync(context, stored is null ? 201 : 200, Versioned(result, kind, version));
    }

    /// <summary>
    /// What the controllers would report once a workload settled: as many replicas as asked, its
    /// generation seen; a workload that was wholly ready stays so, one that was not keeps what it had.
    /// </summary>
    private static void Settle(JsonObject item)
    {
        if (item["spec"]?["replicas"] is not JsonValue replicas || item["status"] is not JsonObject status) return;
        var count = (int)replicas;
        var before = (int?)status["replicas"] ?? 0;
        foreach (var field in new[] { "readyReplicas", "availableReplicas", "currentReplicas" })
            if (status[field] is JsonValue value) status[field] = (int)value >= before ? count : Math.Min((int)value, count);
        status["replicas"] = count;
        status["updatedReplicas"] = count;
        status["observedGeneration"] = item["metadata"]?["generation"]?.DeepClone();
    }

    private async Task ScaleAsync(HttpContext context, Kind kind, string? space, string name)
    {
        if (store.Get(kind, space, name) is not { } item)
        {
            await MissingAsync(context, kind, name);
            return;
        }

        var metadata = item["metadata"]!;
        var scale = new JsonObject
        {
            ["kind"] = "Scale", ["apiVersion"] = "autoscaling/v1",
            ["metadata"] = new JsonObject { ["name"] = name, ["namespace"] = space, ["uid"] = metadata["uid"]?.DeepClone(), ["resourceVersion"] = metadata["resourceVersion"]?.DeepClone(), ["creationTimestamp"] = metadata["creationTimestamp"]?.DeepClone() },
            ["spec"] = new JsonObject { ["replicas"] = item["spec"]?["replicas"]?.DeepClone() ?? 1 },
            ["status"] = new JsonObject { ["replicas"] = item["status"]?["replicas"]?.DeepClone() ?? 0, ["selector"] = string.Join(',', item["spec"]?["selector"]?["matchLabels"]?.AsObject().Select(label => label.Key + "=" + label.Value) ?? []) },
        };
        if (context.Request.Method is "PATCH" or "PUT")
        {
            var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
            var (changed, _, _) = Patches.Apply(scale, [], context.Request.Method == "PUT" ? "application/merge-patch+json" : context.Request.ContentType ?? "", body, Manager(context), true);
            scale["spec"] = changed["spec"]!.DeepClone();
            var before = item.DeepClone();
            item["spec"]!["replicas"] = scale["spec"]!["replicas"]!.DeepClone();
            item["metadata"]!["generation"] = ((long?)item["metadata"]!["generation"] ?? 1) + 1;
            Settle(item);
            if (context.Request.Query["dryRun"] is not ["All"])
                item = store.Put(kind, item, Patches.Owned(before, item, store.OwnersOf(kind, space, name), Manager(context)));
            scale["metadata"]!["resourceVersion"] = item["metadata"]!["resourceVersion"]!.DeepClone();
        }

        await JsonAsync(context, 200, scale);
    }

    private async Task DeleteAsync(HttpContext context, Kind kind, string? space, string name)
    {
        if (store.Get(kind, space, name) is not { } item)
        {
            await MissingAsync(context, kind, name);
            return;
        }

        var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
        var policy = (string?)context.Request.Query["propagationPolicy"]
            ?? (body.Length > 0 ? (string?)JsonNode.Parse(body)?["propagationPolicy"] : null) ?? "Background";
        if (context.Request.Query["dryRun"] is not ["All"])
        {
            // The object, its dependents and a namespace's contents are all gone before the reply,
            // whatever the policy. A real server keeps a namespace in Terminating until it is
            // emptied, and under Foreground keeps the owner, with a deletion timestamp, until its
            // dependents are gone.
            store.Remove(kind, space, name);
            Cascade(item, kind, policy);
        }

        await JsonAsync(context, 200, new JsonObject
        {
            ["kind"] = "Status", ["apiVersion"] = "v1", ["metadata"] = new JsonObject(), ["status"] = "Success",
            ["details"] = new JsonObject { ["name"] = name, ["group"] = kind.Group, ["kind"] = kind.Plural, ["uid"] = item["metadata"]!["uid"]!.DeepClone() },
        });
    }

    /// <summary>What the garbage collector does after a delete: dependents go too (or, orphaned, lose the reference); a namespace takes its contents.</summary>
    private void Cascade(JsonObject gone, Kind kind, string policy)
    {
        var uid = (string?)gone["metadata"]!["uid"];
        foreach (var each in store.Kinds().Where(k => k.Group != "metrics.k8s.io").DistinctBy(k => k.Key))
        {
            foreach (var item in store.List(each, null))
            {
                var metadata = item["metadata"]!;
                var references = metadata["ownerReferences"]?.AsArray();
                var owned = references?.FirstOrDefault(reference => (string?)reference?["uid"] == uid);
                if (kind.Plural == "namespaces" && (string?)metadata["namespace"] == (string?)gone["metadata"]!["name"] && each.Namespaced || owned is not null && policy != "Orphan")
                {
                    store.Remove(each, (string?)metadata["namespace"], (string)metadata["name"]!);
                    Cascade(item, each, policy);
                }
                else if (owned is not null)
                {
                    references!.Remove(owned);
                    store.Put(each, item);
                }
            }
        }
    }

    /// <summary>The manager a write is recorded under: the one asked for, else the client's name.</summary>
    private static string Manager(HttpContext context) =>
        (string?)context.Request.Query["fieldManager"] is { Length: > 0 } asked ? asked
        : context.Request.Headers.UserAgent.ToString().Split('/')[0] is { Length: > 0 } agent ? agent : "unknown";

    private static string Plural(Kind kind) => kind.Group.Length == 0 ? kind.Plural : kind.Plural + "." + kind.Group;

    private static JsonObject Versioned(JsonObject item, Kind kind, string version)
    {
        item["apiVersion"] = kind.ApiVersion(version);
        item["kind"] = kind.Name;
        return item;
    }

    private static JsonObject Partial(JsonObject item) =>
        new() { ["kind"] = "PartialObjectMetadata", ["apiVersion"] = "meta.k8s.io/v1", ["metadata"] = item["metadata"]!.DeepClone() };

    /// <summary>The server's table: a name, an age and, for config maps and secrets, how many data keys.</summary>
    private static JsonObject Table(Kind kind, IEnumerable<JsonObject> items)
    {
        var keyed = kind.Plural is "configmaps" or "secrets";
        var columns = new JsonArray(new JsonObject { ["name"] = "Name", ["type"] = "string", ["format"] = "name", ["description"] = "Name of the resource", ["priority"] = 0 });
        if (keyed) columns.Add(new JsonObject { ["name"] = "Data", ["type"] = "integer", ["format"] = "", ["description"] = "Number of data keys", ["priority"] = 0 });
        columns.Add(new JsonObject { ["name"] = "Age", ["type"] = "string", ["format"] = "", ["description"] = "CreationTimestamp", ["priority"] = 0 });
        var rows = new JsonArray();
        foreach (var item in items)
        {
            var cells = new JsonArray((string?)item["metadata"]!["name"]);
            if (keyed) cells.Add((item["data"]?.AsObject().Count ?? 0) + (item["binaryData"]?.AsObject().Count ?? 0));
            // Age is always whole days, so anything under a day shows 0d, where the real server's
            // column gives a short duration that can also be in hours, minutes or seconds.
            cells.Add(DateTimeOffset.TryParse((string?)item["metadata"]!["creationTimestamp"], out var created) ? $"{(int)(DateTimeOffset.UtcNow - created).TotalDays}d" : "<unknown>");
            rows.Add(new JsonObject { ["cells"] = cells, ["object"] = Partial(item) });
        }

        return new JsonObject { ["kind"] = "Table", ["apiVersion"] = "meta.k8s.io/v1", ["metadata"] = new JsonObject(), ["columnDefinitions"] = columns, ["rows"] = rows };
    }

    private static Task MissingAsync(HttpContext context, Kind kind, string name) =>
        StatusAsync(context, 404, "NotFound", $"{Plural(kind)} \"{name}\" not found", new JsonObject { ["name"] = name, ["group"] = kind.Group, ["kind"] = kind.Plural });

    public static Task StatusAsync(HttpContext context, int code, string reason, string message, JsonObject? details = null) =>
        JsonAsync(context, code, new JsonObject
        {
            ["kind"] = "Status", ["apiVersion"] = "v1", ["metadata"] = new JsonObject(), ["status"] = "Failure",
            ["message"] = message, ["reason"] = reason, ["details"] = details, ["code"] = code,
        });

    public static async Task JsonAsync(HttpContext context, int code, JsonNode answer)
    {
        context.Response.StatusCode = code;
        context.Response.ContentType = "application/json";
        await context.Response.WriteAsync(answer.ToJsonString());
    }
}
