// Stands in for metrics-server (the metrics.k8s.io node and pod lists) and for a Prometheus
// reached through the API server's service proxy (/api/v1/query and /api/v1/query_range), both
// computing usage from the running pods' requests and the time asked for.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.WebUtilities;

namespace KubernetesApi;

public sealed partial class Metrics(Store store)
{
    private static readonly Kind ThePods = Store.Builtins.First(kind => kind.Plural == "pods");
    private static readonly Kind TheNodes = Store.Builtins.First(kind => kind.Plural == "nodes");
    private static readonly Kind TheServices = Store.Builtins.First(kind => kind.Plural == "services");

    /// <summary>One running container: where it runs and what it uses at a time.</summary>
    private sealed record Running(string Namespace, string Pod, string Container, string Node, double Cpu, double Memory, double Phase)
    {
        /// <summary>
        /// Usage is not measured but modelled as a sine wave on the request: CPU swings between 0.2
        /// and 0.9 of it and memory between 0.6 and 0.9, with each container shifted by its Phase.
        /// </summary>
        public double CpuAt(double time) => Cpu * (0.55 + 0.35 * Math.Sin(time / 900 + Phase));
        public double MemoryAt(double time) => Memory * (0.75 + 0.15 * Math.Sin(time / 1800 + Phase));
    }

    private List<Running> Containers() =>
        store.List(ThePods, null).Where(pod => (string?)pod["status"]?["phase"] == "Running").SelectMany(pod =>
            pod["spec"]!["containers"]!.AsArray().Select(container =>
            {
                var space = (string)pod["metadata"]!["namespace"]!;
                var name = (string)pod["metadata"]!["name"]!;
                var requests = container!["resources"]?["requests"];
                var key = $"{space}/{name}/{container["name"]}";
                return new Running(space, name, (string)container["name"]!, (string?)pod["spec"]!["nodeName"] ?? "",
                    Quantity((string?)requests?["cpu"]) ?? 0.002, Quantity((string?)requests?["memory"]) ?? 8 * 1024 * 1024,
                    key.Sum(c => c) % 628 / 100.0);
            })).ToList();

    /// <summary>A Kubernetes quantity ("250m", "1.5", "128Mi", "1G") as a number.</summary>
    private static double? Quantity(string? text)
    {
        if (text is null) return null;
        // Kubernetes also accepts the suffixes P, E, Pi and Ei, but this list stops at T and Ti,
        // so a quantity with a larger suffix fails to parse here.
        string[] suffixes = ["Ki", "Mi", "Gi", "Ti", "n", "u", "m", "k", "M", "G", "T"];
        double[] scales = [1024, 1024 * 1024, 1024 * 1024 * 1024, 1024d * 1024 * 1024 * 1024, 1e-9, 1e-6, 1e-3, 1e3, 1e6, 1e9, 1e12];
        var at = Array.FindIndex(suffixes, suffix => text.EndsWith(suffix, StringComparison.Ordinal));
        return double.Parse(at < 0 ? text : text[..^suffixes[at].Length], CultureInfo.InvariantCulture) * (at < 0 ? 1 : scales[at]);
    }

    private static JsonObject Usage(double cpu, double memory) =>
        new() { ["cpu"] = $"{(long)(cpu * 1e9)}n", ["memory"] = $"{(long)(memory / 1024)}Ki" };

    /// <summary>The metrics.k8s.io answer for nodes or pods, listed or one by name; null when there is no such one.</summary>
    public JsonObject? Of(Kind kind, string version, string? space, string? name)
    {
        var now = DateTimeOffset.UtcNow;
        var time = now.ToUnixTimeSeconds();
        var containers = Containers();
        var items = new List<JsonObject>();
        if (kind.Plural == "nodes")
        {
            foreach (var node in store.List(TheNodes, null))
            {
                var named = (string)node["metadata"]!["name"]!;
                var on = containers.Where(each => each.Node == named).ToList();
                items.Add(new JsonObject
                {
                    ["metadata"] = new JsonObject { ["name"] = named, ["creationTimestamp"] = now.ToString("yyyy-MM-ddTHH:mm:ssZ") },
                    ["timestamp"] = now.ToString("yyyy-MM-ddTHH:mm:ssZ"), ["window"] = "20s",
                    ["usage"] = Usage(0.1 + on.Sum(each => each.CpuAt(time)), 300 * 1024 * 1024 + on.Sum(each => each.MemoryAt(time))),
                });
            }
        }
        else
        {
            foreach (var pod in containers.Where(each => space is null || each.Namespace == space).GroupBy(each => (each.Namespace, each.Pod)))
            {
                items.Add(new JsonObject
                {
                    ["metadata"] = new JsonObject { ["name"] = pod.Key.Pod, ["namespace"] = pod.Key.Namespace, ["creationTimestamp"] = now.ToString("yyyy-MM-ddTHH:mm:ssZ") },
                    ["timestamp"] = now.ToString("yyyy-MM-ddTHH:mm:ssZ"), ["window"] = "20s",
                    ["containers"] = new JsonArray(pod.Select(each => (JsonNode?)new JsonObject { ["name"] = each.Container, ["usage"] = Usage(each.CpuAt(time), each.MemoryAt(time)) }).ToArray()),
                });
            }
        }

        foreach (var item in items)
        {
            item["kind"] = kind.Name;
            item["apiVersion"] = kind.ApiVersion(version);
        }

        if (name is not null) return items.FirstOrDefault(item => (string?)item["metadata"]!["name"] == name);
        return new JsonObject { ["kind"] = kind.Name + "List", ["apiVersion"] = kind.ApiVersion(version), ["metadata"] = new JsonObject(), ["items"] = new JsonArray(items.ToArray<JsonNode?>()) };
    }

    /// <summary>The service proxy: only a Prometheus service answers, with Prometheus's HTTP API.</summary>
    public async Task ProxyAsync(HttpContext context, string space, string target, string path)
    {
        var name = target.Split(':')[0];
        if (store.Get(TheServices, space, name) is not { } service)
        {
            await Api.StatusAsync(context, 404, "NotFound", $"services \"{name}\" not found", new JsonObject { ["name"] = name, ["kind"] = "services" });
            return;
        }

        var labels = service["metadata"]?["labels"];
        if ((string?)labels?["app.kubernetes.io/name"] != "prometheus" && (string?)labels?["app"] != "prometheus" && (string?)labels?["operated-prometheus"] != "true")
        {
            // Any other service answers 503 here, whereas the API server would proxy the request
            // to it.
            await Api.StatusAsync(context, 503, "ServiceUnavailable", $"no endpoints available for service \"{name}\"");
            return;
        }

        // The client may send the Prometheus path and its query escaped inside the proxy path.
        var whole = path.Replace("%2F", "/", StringComparison.OrdinalIgnoreCase) + context.Request.QueryString.Value;
        var cut = whole.IndexOf('?');
        var parameters = QueryHelpers.ParseQuery(cut < 0 ? "" : whole[cut..]);
        string? Parameter(string name) => parameters.TryGetValue(name, out var value) ? value.ToString() : null;
        var asked = Parameter("query") ?? "";
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        JsonObject? data = null;
        if ((cut < 0 ? whole : whole[..cut]).TrimEnd('/') is "api/v1/query" or "api/v1/query_range" && Evaluate(asked) is { } series)
        {
            var range = whole.StartsWith("api/v1/query_range", StringComparison.Ordinal);
            var times = new List<double>();
            // Only a step in plain seconds, with or without a trailing s, parses here. Any other
            // step, or a bad start or end, gives empty series where Prometheus answers bad_data.
            // Past 11000 points the series is cut short where Prometheus refuses the query.
            if (range && double.TryParse(Parameter("start"), CultureInfo.InvariantCulture, out var start) && double.TryParse(Parameter("end"), CultureInfo.InvariantCulture, out var end)
                && double.TryParse((Parameter("step") ?? "").TrimEnd('s'), CultureInfo.InvariantCulture, out var step) && step > 0)
                for (var time = start; time <= end && times.Count < 11000; time += step) times.Add(time);
            else if (!range) times.Add(double.TryParse(Parameter("time"), CultureInfo.InvariantCulture, out var at) ? at : now);
            var result = new JsonArray();
            foreach (var (metric, value) in series)
            {
                JsonArray Sample(double time) => new(time, value(time).ToString("G", CultureInfo.InvariantCulture));
                var labelled = new JsonObject(metric.Select(label => KeyValuePair.Create(label.Key, (JsonNode?)label.Value)));
                result.Add(range ? new JsonObject { ["metric"] = labelled, ["values"] = new JsonArray(times.Select(time => (JsonNode?)Sample(time)).ToArray()) }
                    : new JsonObject { ["metric"] = labelled, ["value"] = Sample(times[0]) });
            }

            data = new JsonObject { ["resultType"] = range ? "matrix" : "vector", ["result"] = result };
        }

        if (data is null)
        {
            await Api.JsonAsync(context, 400, new JsonObject { ["status"] = "error", ["errorType"] = "bad_data", ["error"] = $"unsupported query \"{asked}\": this Prometheus answers vector(N) and sums of container_cpu_usage_seconds_total or container_memory_working_set_bytes" });
            return;
        }

        await Api.JsonAsync(context, 200, new JsonObject { ["status"] = "success", ["data"] = data });
    }

    /// <summary>
    /// The series of the PromQL shapes the program sends: vector(N), and the sum (optionally by labels)
    /// of the containers' CPU rate or working-set memory; null for anything else.
    /// </summary>
    private List<(Dictionary<string, string> Metric, Func<double, double> Value)>? Evaluate(string query)
    {
        if (Constant().Match(query) is { Success: true } constant)
            return [(new(), _ => double.Parse(constant.Groups[1].Value, CultureInfo.InvariantCulture))];
        var shape = Summed().Match(query);
        if (!shape.Success) return null;
        var cpu = shape.Groups[3].Value == "container_cpu_usage_seconds_total";
        if (cpu != shape.Groups[2].Success) return null;
        var by = shape.Groups[1].Success ? shape.Groups[1].Value.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries) : [];
        if (by.Any(label => label is not ("namespace" or "pod" or "container" or "node"))) return null;
        string LabelOf(Running each, string label) => label switch { "namespace" => each.Namespace, "pod" => each.Pod, "container" => each.Container, _ => each.Node };
        return Containers().GroupBy(each => string.Join('\n', by.Select(label => LabelOf(each, label)))).Select(group =>
        {
            var members = group.ToList();
            return (by.ToDictionary(label => label, label => LabelOf(members[0], label)),
                (Func<double, double>)(time => members.Sum(each => cpu ? each.CpuAt(time) : each.MemoryAt(time))));
        }).ToList();
    }

    [GeneratedRegex(@"^\s*vector\(\s*([0-9.]+)\s*\)\s*$")]
    private static partial Regex Constant();

    /// <summary>
    /// Label matchers in braces and the rate window are accepted but ignored, so every running
    /// container is summed.
    /// </summary>
    [GeneratedRegex("""^\s*sum\s*(?:by\s*\(([^)]*)\)\s*)?\(\s*(rate\()?(container_cpu_usage_seconds_total|container_memory_working_set_bytes)(?:\{[^}]*\})?(?(2)\[\w+\]\))\s*\)\s*$""")]
    private static partial Regex Summed();
}
