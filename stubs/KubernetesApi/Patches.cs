// Stands in for a Kubernetes API server's patch machinery: JSON patch, JSON merge patch,
// strategic merge patch (lists of named items merged by name, $patch directives) and
// server-side apply with field managers and their conflicts.
using System.Text.Json.Nodes;
using YamlDotNet.Serialization;

namespace KubernetesApi;

public static class Patches
{
    private static readonly HashSet<string> Unowned =
        [".apiVersion", ".kind", ".status", ".metadata.name", ".metadata.namespace", ".metadata.resourceVersion", ".metadata.uid",
         ".metadata.creationTimestamp", ".metadata.managedFields", ".metadata.generation", ".metadata.deletionTimestamp"];

    /// <summary>A JSON or YAML body as JSON.</summary>
    public static JsonNode Body(string text)
    {
        try
        {
            return JsonNode.Parse(text)!;
        }
        catch (System.Text.Json.JsonException)
        {
            var yaml = new DeserializerBuilder().WithAttemptingUnquotedStringTypeDeserialization().Build().Deserialize(new StringReader(text));
            return JsonNode.Parse(new SerializerBuilder().JsonCompatible().Build().Serialize(yaml))!;
        }
    }

    /// <summary>
    /// The fields an object sets, by path (".spec.replicas", ".spec.template.spec.containers[name=\"web\"].image"),
    /// lists of named items entered by name, other lists whole.
    /// </summary>
    public static IEnumerable<KeyValuePair<string, JsonNode?>> Leaves(JsonNode? node, string path = "")
    {
        if (Unowned.Contains(path)) yield break;
        if (node is JsonObject map && map.Count > 0)
        {
            foreach (var (name, value) in map)
                foreach (var leaf in Leaves(value, path + "." + name)) yield return leaf;
        }
        else if (node is JsonArray list && list.Count > 0 && list.All(Named))
        {
            foreach (var item in list)
                foreach (var leaf in Leaves(item, path + "[name=\"" + item!["name"] + "\"]")) yield return leaf;
        }
        else if (path.Length > 0)
        {
            yield return new(path, node);
        }
    }

    /// <summary>RFC 7386: objects merged key by key, null removes, anything else replaces.</summary>
    public static JsonNode? Merge(JsonNode? target, JsonNode? patch, bool strategic)
    {
        if (patch is JsonArray list && strategic && target is JsonArray existing && list.All(Named) && existing.All(Named))
        {
            var merged = existing.DeepClone().AsArray();
            foreach (var item in list)
            {
                var at = merged.ToList().FindIndex(each => (string?)each!["name"] == (string?)item!["name"]);
                if ((string?)item!["$patch"] == "delete") { if (at >= 0) merged.RemoveAt(at); }
                else if (at >= 0) merged[at] = Merge(merged[at], item, true);
                else merged.Add(Merge(null, item, true));
            }

            return merged;
        }

        if (patch is not JsonObject changes) return patch?.DeepClone();
        if (strategic && (string?)changes["$patch"] == "replace")
        {
            var whole = changes.DeepClone().AsObject();
            whole.Remove("$patch");
            return whole;
        }

        var result = target is JsonObject map ? map.DeepClone().AsObject() : new JsonObject();
        foreach (var (name, value) in changes)
        {
            if (name.StartsWith('$')) continue;
            if (value is null) result.Remove(name);
            else result[name] = Merge(result[name], value, strategic);
        }

        return result;
    }

    /// <summary>RFC 6902: add, replace, remove and test; a failed test or a missing path throws.</summary>
    public static JsonNode JsonPatch(JsonNode target, JsonArray operations)
    {
        var result = target.DeepClone();
        foreach (var operation in operations)
        {
            var op = (string)operation!["op"]!;
            var steps = ((string)operation["path"]!).Split('/').Skip(1).Select(step => step.Replace("~1", "/").Replace("~0", "~")).ToArray();
            var parent = steps[..^1].Aggregate((JsonNode?)result, (node, step) => node is JsonArray a ? a[int.Parse(step)] : node?[step])
                ?? throw new InvalidOperationException("the path " + operation["path"] + " does not exist");
            var last = steps[^1];
            var value = operation["value"]?.DeepClone();
            switch (op, parent)
            {
                case ("test", _):
                    var present = parent is JsonArray t ? t[int.Parse(last)] : parent[last];
                    if (!JsonNode.DeepEquals(present, value)) throw new InvalidOperationException("the test of " + operation["path"] + " failed");
                    break;
                case ("remove", JsonArray array): array.RemoveAt(int.Parse(last)); break;
                case ("remove", JsonObject map):
                    if (!map.Remove(last)) throw new InvalidOperationException("the path " + operation["path"] + " does not exist");
                    break;
                case ("add", JsonArray array) when last == "-": array.Add(value); break;
                case ("add", JsonArray array): array.Insert(int.Parse(last), value); break;
                case ("replace", JsonArray array): array[int.Parse(last)] = value; break;
                case ("add" or "replace", JsonObject map):
                    if (op == "replace" && !map.ContainsKey(last)) throw new InvalidOperationException("the path " + operation["path"] + " does not exist");
                    map[last] = value;
                    break;
                default: throw new InvalidOperationException("the operation " + op + " is not supported");
            }
        }

        return result;
    }

    /// <summary>
    /// Applies a patch by its content type. Server-side apply first checks the fields the body sets
    /// against the other managers' fields: a value it changes in a field another manager owns is a
    /// conflict unless forced. The owners are updated to whoever last set each field.
    /// </summary>
    public static (JsonObject Result, Dictionary<string, string> Owners, List<(string Field, string Manager)> Conflicts) Apply(
        JsonObject? current, Dictionary<string, string> owners, string contentType, string body, string manager, bool force)
    {
        var patch = Body(body);
        var conflicts = new List<(string, string)>();
        JsonNode result;
        if (contentType.StartsWith("application/apply-patch", StringComparison.Ordinal))
        {
            foreach (var (field, value) in Leaves(patch))
            {
                if (owners.TryGetValue(field, out var owner) && owner != manager && !JsonNode.DeepEquals(ValueAt(current, field), value))
                    conflicts.Add((field, owner));
            }

            if (conflicts.Count > 0 && !force) return (current!, owners, conflicts);
            result = Merge(current, patch, true)!;
        }
        else if (contentType.StartsWith("application/json-patch", StringComparison.Ordinal))
        {
            result = JsonPatch(current!, patch.AsArray());
        }
        else
        {
            result = Merge(current, patch, contentType.StartsWith("application/strategic", StringComparison.Ordinal))!;
        }

        return (result.AsObject(), Owned(current, result, owners, manager), conflicts);
    }

    /// <summary>The owners after a change: every field the change set (or changed) is the manager's.</summary>
    public static Dictionary<string, string> Owned(JsonNode? before, JsonNode after, Dictionary<string, string> owners, string manager)
    {
        var was = Leaves(before).ToDictionary(leaf => leaf.Key, leaf => leaf.Value);
        var result = new Dictionary<string, string>(owners);
        foreach (var (field, value) in Leaves(after))
        {
            if (!was.TryGetValue(field, out var old) || !JsonNode.DeepEquals(old, value) || !result.ContainsKey(field)) result[field] = manager;
        }

        return result;
    }

    private static bool Named(JsonNode? item) => item is JsonObject map && map["name"] is JsonValue;

    private static JsonNode? ValueAt(JsonNode? node, string field) =>
        Leaves(node).FirstOrDefault(leaf => leaf.Key == field).Value;
}
