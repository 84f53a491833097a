// Stands in for a Kubernetes API server's storage (etcd and the API machinery over it): resources
// held in memory, seeded from cluster.json, with resource versions, watches and selectors.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;

namespace KubernetesApi;

/// <summary>One kind the server serves: where it lives and what it is called.</summary>
public sealed record Kind(string Group, string[] Versions, string Plural, string Name, bool Namespaced, string[]? Subresources = null)
{
    public string Key => Group + "/" + Plural;
    public string ApiVersion(string version) => Group.Length == 0 ? version : Group + "/" + version;
}

/// <summary>One change, as a watch sends it.</summary>
public sealed record Change(long Version, string Type, Kind Kind, JsonObject Object);

/// <summary>The resources, every change to them, and who watches them.</summary>
public sealed class Store
{
    public static readonly Kind[] Builtins =
    [
        new("", ["v1"], "namespaces", "Namespace", false),
        new("", ["v1"], "nodes", "Node", false, ["status"]),
        new("", ["v1"], "pods", "Pod", true, ["status", "log", "exec", "portforward"]),
        new("", ["v1"], "services", "Service", true, ["status", "proxy"]),
        new("", ["v1"], "endpoints", "Endpoints", true),
        new("", ["v1"], "configmaps", "ConfigMap", true),
        new("", ["v1"], "secrets", "Secret", true),
        new("", ["v1"], "events", "Event", true),
        new("", ["v1"], "persistentvolumeclaims", "PersistentVolumeClaim", true, ["status"]),
        new("", ["v1"], "persistentvolumes", "PersistentVolume", false, ["status"]),
        new("", ["v1"], "serviceaccounts", "ServiceAccount", true),
        new("apps", ["v1"], "deployments", "Deployment", true, ["status", "scale"]),
        new("apps", ["v1"], "replicasets", "ReplicaSet", true, ["status", "scale"]),
        new("apps", ["v1"], "statefulsets", "StatefulSet", true, ["status", "scale"]),
        new("apps", ["v1"], "daemonsets", "DaemonSet", true, ["status"]),
        new("apps", ["v1"], "controllerrevisions", "ControllerRevision", true),
        new("batch", ["v1"], "jobs", "Job", true, ["status"]),
        new("batch", ["v1"], "cronjobs", "CronJob", true, ["status"]),
        new("autoscaling", ["v2"], "horizontalpodautoscalers", "HorizontalPodAutoscaler", true, ["status"]),
        new("policy", ["v1"], "poddisruptionbudgets", "PodDisruptionBudget", true, ["status"]),
        new("networking.k8s.io", ["v1"], "ingresses", "Ingress", true, ["status"]),
        new("networking.k8s.io", ["v1"], "networkpolicies", "NetworkPolicy", true),
        new("discovery.k8s.io", ["v1"], "endpointslices", "EndpointSlice", true),
        new("storage.k8s.io", ["v1"], "storageclasses", "StorageClass", false),
        new("rbac.authorization.k8s.io", ["v1"], "roles", "Role", true),
        new("rbac.authorization.k8s.io", ["v1"], "rolebindings", "RoleBinding", true),
        new("rbac.authorization.k8s.io", ["v1"], "clusterroles", "ClusterRole", false),
        new("rbac.authorization.k8s.io", ["v1"], "clusterrolebindings", "ClusterRoleBinding", false),
        new("apiextensions.k8s.io", ["v1"], "customresourcedefinitions", "CustomResourceDefinition", false, ["status"]),
        new("metrics.k8s.io", ["v1beta1"], "nodes", "NodeMetrics", false),
        new("metrics.k8s.io", ["v1beta1"], "pods", "PodMetrics", true),
    ];

    private const int Kept = 2000;
    private readonly object _gate = new();
    private readonly SortedDictionary<string, JsonObject> _objects = new(StringComparer.Ordinal);
    private readonly Dictionary<string, Dictionary<string, string>> _owners = new(StringComparer.Ordinal);
    private readonly List<Change> _history = [];
    private readonly List<(Kind Kind, ChannelWriter<Change> Writer)> _watchers = [];
    private long _version;
    private long _compacted;

    public long Version { get { lock (_gate) return _version; } }

    /// <summary>The built-in kinds and the kinds the stored definitions add.</summary>
    public IEnumerable<Kind> Kinds()
    {
        var defined = new List<Kind>();
        lock (_gate)
        {
            foreach (var (key, crd) in _objects.Where(each => each.Key.StartsWith("apiextensions.k8s.io/customresourcedefinitions/", StringComparison.Ordinal)))
            {
                var spec = crd["spec"];
                // Every kind a stored definition adds gets a status subresource here, while the
                // real API server adds one only when a CRD version declares subresources.status.
                defined.Add(new(
                    (string?)spec?["group"] ?? "",
                    spec?["versions"]?.AsArray().Where(v => (bool?)v?["served"] != false).Select(v => (string)v!["name"]!).ToArray() ?? [],
                    (string?)spec?["names"]?["plural"] ?? "",
                    (string?)spec?["names"]?["kind"] ?? "",
                    (string?)spec?["scope"] != "Cluster",
                    ["status"]));
            }
        }

        return Builtins.Concat(defined);
    }

    public Kind? Find(string group, string version, string plural) =>
        Kinds().FirstOrDefault(kind => kind.Group == group && kind.Plural == plural && kind.Versions.Contains(version));

    public Kind? KindOf(string apiVersion, string name)
    {
        var slash = apiVersion.LastIndexOf('/');
        var (group, version) = slash < 0 ? ("", apiVersion) : (apiVersion[..slash], apiVersion[(slash + 1)..]);
        return Kinds().FirstOrDefault(kind => kind.Group == group && kind.Name == name && kind.Versions.Contains(version) && kind.Group != "metrics.k8s.io");
    }

    private static string KeyOf(Kind kind, string? space, string name) => kind.Key + "/" + (kind.Namespaced ? space : "") + "/" + name;

    public JsonObject? Get(Kind kind, string? space, string name)
    {
        lock (_gate) return _objects.GetValueOrDefault(KeyOf(kind, space, name))?.DeepClone().AsObject();
    }

    /// <summary>Every object of a kind (in one namespace, or all), in name order.</summary>
    public List<JsonObject> List(Kind kind, string? space)
    {
        var prefix = kind.Key + "/" + (kind.Namespaced && space is not null ? space + "/" : "");
        lock (_gate)
        {
            return _objects.Where(each => each.Key.StartsWith(prefix, StringComparison.Ordinal) && each.Key.Count(c => c == '/') == kind.Key.Count(c => c == '/') + 2)
                .Select(each => each.Value.DeepClone().AsObject()).ToList();
        }
    }

    public Dictionary<string, string> OwnersOf(Kind kind, string? space, string name)
    {
        lock (_gate) return new(_owners.GetValueOrDefault(KeyOf(kind, space, name)) ?? new());
    }

    /// <summary>Stores an object (new or changed): a new resource version, a history entry and the watchers told.</summary>
    public JsonObject Put(Kind kind, JsonObject item, Dictionary<string, string>? owners = null)
    {
        lock (_gate)
        {
            var metadata = item["metadata"]!.AsObject();
            var key = KeyOf(kind, (string?)metadata["namespace"], (string)metadata["name"]!);
            // Put never compares an incoming metadata.resourceVersion with the stored one, so a
            // stale write is stored rather than refused with a conflict as real storage does.
            var type = _objects.ContainsKey(key) ? "MODIFIED" : "ADDED";
            metadata["resourceVersion"] = (++_version).ToString();
            // A uid or creationTimestamp the caller sends is kept here, whereas the real API
            // server sets both itself when an object is created.
            metadata["uid"] ??= Guid.NewGuid().ToString();
            metadata["creationTimestamp"] ??= DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            // The stored apiVersion is always the kind's first listed version, not the version a
            // request used.
            item["apiVersion"] = kind.ApiVersion(kind.Versions[0]);
            item["kind"] = kind.Name;
            _objects[key] = item.DeepClone().AsObject();
            if (owners is not null) _owners[key] = owners;
            Tell(new(_version, type, kind, item.DeepClone().AsObject()));
            return item;
        }
    }

    public JsonObject? Remove(Kind kind, string? space, string name)
    {
        lock (_gate)
        {
            var key = KeyOf(kind, space, name);
            // Deletion is immediate: no finalizers or grace periods hold it back and no
            // deletionTimestamp is set, unlike the real API server.
            if (!_objects.Remove(key, out var gone)) return null;
            _owners.Remove(key);
            gone["metadata"]!["resourceVersion"] = (++_version).ToString();
            Tell(new(_version, "DELETED", kind, gone.DeepClone().AsObject()));
            return gone;
        }
    }

    private void Tell(Change change)
    {
        _history.Add(change);
        // History is trimmed by count, keeping the last 2000 changes across all kinds, where the
        // real server compacts etcd on a timer.
        if (_history.Count > Kept)
        {
            _compacted = _history[0].Version;
            _history.RemoveAt(0);
        }

        foreach (var watcher in _watchers.Where(each => each.Kind.Key == change.Kind.Key))
        {
            watcher.Writer.TryWrite(change);
        }
    }

    /// <summary>
    /// Opens a watch of a kind: the changes after <paramref name="from"/> (or every object as ADDED when
    /// there is none) followed by every later change; null when that version is compacted away.
    /// </summary>
    public (List<Change> Replay, ChannelReader<Change> Live, Action Stop)? Watch(Kind kind, string? space, long? from)
    {
        lock (_gate)
        {
            // A watch from a version older than the oldest kept change gets null, the counterpart
            // of the real server's 410 Gone for a too-old resourceVersion.
            if (from is { } version && version < _compacted) return null;
            var replay = from is { } after
                ? _history.Where(each => each.Version > after && each.Kind.Key == kind.Key).ToList()
                : List(kind, space).Select(each => new Change(_version, "ADDED", kind, each)).ToList();
            var channel = Channel.CreateUnbounded<Change>();
            var entry = (kind, channel.Writer);
            _watchers.Add(entry);
            return (replay, channel.Reader, () => { lock (_gate) _watchers.Remove(entry); channel.Writer.TryComplete(); });
        }
    }

    /// <summary>Loads the objects of the data file, each owned by the client that created it.</summary>
    public void Seed(JsonArray items)
    {
        Dated(items, DateTimeOffset.UtcNow);
        foreach (var item in items.Select(each => each!.AsObject()))
        {
            var kind = KindOf((string)item["apiVersion"]!, (string)item["kind"]!)
                ?? throw new InvalidOperationException("cluster.json: no kind " + item["apiVersion"] + " " + item["kind"]);
            var owners = Patches.Leaves(item).ToDictionary(leaf => leaf.Key, _ => "kubectl-client-side-apply");
            Put(kind, item, owners);
        }

        lock (_gate) _history.Clear();
    }

    /// <summary>Turns the data file's relative times ("now", "now-90m", "now-2d") into times from <paramref name="now"/>.</summary>
    private static void Dated(JsonNode? node, DateTimeOffset now)
    {
        var children = node is JsonObject map ? map.Select(each => each.Key).ToList() : node is JsonArray list ? Enumerable.Range(0, list.Count).Select(at => at.ToString()).ToList() : [];
        foreach (var child in children)
        {
            var value = node is JsonArray array ? array[int.Parse(child)] : node![child];
            if (value is JsonValue && value.GetValueKind() == JsonValueKind.String && System.Text.RegularExpressions.Regex.Match((string)value!, "^now(?:-([0-9]+)([smhd]))?$") is { Success: true } relative)
            {
                var ago = relative.Groups[1].Success ? int.Parse(relative.Groups[1].Value) * relative.Groups[2].Value switch { "s" => 1, "m" => 60, "h" => 3600, _ => 86400 } : 0;
                JsonNode dated = now.AddSeconds(-ago).ToString("yyyy-MM-ddTHH:mm:ssZ");
                if (node is JsonArray into) into[int.Parse(child)] = dated;
                else node![child] = dated;
            }
            else
            {
                Dated(value, now);
            }
        }
    }

    /// <summary>Whether an object carries the labels a selector asks for ("a=b,c!=d,e in (f,g),h notin (i),j,!k").</summary>
    public static bool Labelled(JsonObject item, string? selector)
    {
        if (string.IsNullOrWhiteSpace(selector)) return true;
        var labels = item["metadata"]?["labels"]?.AsObject();
        string? Label(string key) => (string?)labels?[key];
        foreach (var term in Terms(selector))
        {
            var words = term.Split(' ', 2, StringSplitOptions.TrimEntries);
            bool holds;
            if (words.Length == 2 && words[1].StartsWith("in ", StringComparison.Ordinal) || words.Length == 2 && words[1].StartsWith("notin ", StringComparison.Ordinal))
            {
                var negated = words[1].StartsWith("notin", StringComparison.Ordinal);
                var set = words[1][(words[1].IndexOf('(') + 1)..words[1].LastIndexOf(')')].Split(',', StringSplitOptions.TrimEntries);
                holds = negated ? Label(words[0]) is not { } v || !set.Contains(v) : Label(words[0]) is { } w && set.Contains(w);
            }
            else if (term.Contains("!="))
            {
                var parts = term.Split("!=", 2, StringSplitOptions.TrimEntries);
                holds = Label(parts[0]) != parts[1];
            }
            else if (term.Contains('='))
            {
                var parts = term.Replace("==", "=").Split('=', 2, StringSplitOptions.TrimEntries);
                holds = Label(parts[0]) == parts[1];
            }
            else
            {
                holds = term.StartsWith('!') ? Label(term[1..]) is null : Label(term) is not null;
            }

            if (!holds) return false;
        }

        return true;
    }

    /// <summary>Whether an object's fields hold what a field selector asks ("metadata.name=x,status.phase!=Running").</summary>
    public static bool Fielded(JsonObject item, string? selector)
    {
        if (string.IsNullOrWhiteSpace(selector)) return true;
        foreach (var term in Terms(selector))
        {
            var negated = term.Contains("!=");
            var parts = term.Replace("!=", "=").Replace("==", "=").Split('=', 2, StringSplitOptions.TrimEntries);
            // Any dotted path is accepted here, while the real server supports only a few fields
            // per kind and rejects others. A missing or non-scalar field compares as an empty
            // string.
            JsonNode? node = item;
            foreach (var step in parts[0].Split('.')) node = node is JsonObject o ? o[step] : null;
            var value = node is JsonValue ? node.ToString() : "";
            if ((value == parts[1]) == negated) return false;
        }

        return true;
    }

    /// <summary>The terms of a selector, split at the commas outside parentheses.</summary>
    private static IEnumerable<string> Terms(string selector)
    {
        var depth = 0;
        var start = 0;
        for (var at = 0; at <= selector.Length; at++)
        {
            if (at == selector.Length || selector[at] == ',' && depth == 0)
            {
                if (selector[start..at].Trim() is { Length: > 0 } term) yield return term;
                start = at + 1;
            }
            else if (selector[at] == '(') depth++;
            else if (selector[at] == ')') depth--;
        }
    }

    public static JsonObject Parse(string text) => JsonNode.Parse(text)!.AsObject();

    public static string Text(JsonNode node) => node.ToJsonString(new JsonSerializerOptions { WriteIndented = false });
}
