/*
 * Produces a workload's manifest with recommended CPU and memory quantities written into its
 * containers. The handler looks up the kind's API version and container path, fetches and parses
 * the manifest through the dispatcher and reader, and then builds quantity strings from the
 * recommendations. Rightsized matches containers by name and turns each quantity into an offset
 * edit, while also updating the parsed tree. If any quantity can't be edited in place, the writer
 * re-serializes that tree instead. For Deployments and StatefulSets, the handler then fetches the
 * HorizontalPodAutoscalers aimed at the workload and reports those that scale on CPU or memory
 * utilization.
 */
using System.Collections.Frozen;
using System.Globalization;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Recommendations;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Domain.Recommendations;
using ZenvoMex.Domain.Resources;
using ResourceManifest = ZenvoMex.Contracts.Resources.ResourceManifest;

namespace ZenvoMex.Application.Recommendations;

/// <summary>
/// Reads the manifest of the workload a recommendation was computed on and returns it with the
/// recommended requests and limits written in.
///
/// Each changed quantity is replaced in place at its offset through <see cref="ManifestOffsets"/>,
/// so every other byte of the document round-trips. Where a quantity cannot be replaced in place —
/// a block scalar, or one the container does not have — the whole document is written anew instead.
///
/// Only the workload that owns the pods is read and rewritten.
/// </summary>
internal sealed class GetRightsizedManifestHandler(IDispatcher dispatcher, IManifestReader reader, IManifestWriter writer)
    : IQueryHandler<GetRightsizedManifest, RightsizedManifest>
{
    /// <summary>
    /// Binary unit divisors used by MemoryOf for the Ki, Mi and Gi suffixes.
    /// </summary>
    private const long Kibi = 1024L;
    private const long Mebi = 1024L * 1024L;
    private const long Gibi = 1024L * 1024L * 1024L;

    /// <summary>
    /// The container path shared by the three apps/v1 kinds.
    /// </summary>
    private static readonly string[] TheContainersOfAWorkload =
        ["spec", "template", "spec", "containers"];

    // A CronJob's pod template is one level below the Job it runs, so its containers lie at a
    // different path.
    private static readonly FrozenDictionary<string, (string ApiVersion, string[] Containers)> TheKinds =
        new Dictionary<string, (string, string[])>(StringComparer.Ordinal)
        {
            // Lookup is ordinal, so a Kind must match these keys exactly, including case.
            ["Deployment"] = ("apps/v1", TheContainersOfAWorkload),
            ["StatefulSet"] = ("apps/v1", TheContainersOfAWorkload),
            ["DaemonSet"] = ("apps/v1", TheContainersOfAWorkload),
            ["CronJob"] = ("batch/v1", ["spec", "jobTemplate", "spec", "template", "spec", "containers"]),
        }.ToFrozenDictionary(StringComparer.Ordinal);

    // The workloads whose autoscalers are looked up.
    private static readonly FrozenSet<string> TheScaled =
        new[] { "Deployment", "StatefulSet" }.ToFrozenSet(StringComparer.Ordinal);

    // The workloads reported as recreating their pods when changed.
    private static readonly FrozenSet<string> TheRecreating =
        new[] { "StatefulSet", "DaemonSet" }.ToFrozenSet(StringComparer.Ordinal);

    public async Task<RightsizedManifest> HandleAsync(
        GetRightsizedManifest query, CancellationToken cancellationToken)
    {
        // A kind missing from TheKinds is refused before anything is read from the cluster.
        ArgumentNullException.ThrowIfNull(query);

        WorkloadReference workload = query.Workload;
        if (!TheKinds.TryGetValue(workload.Kind, out (string ApiVersion, string[] Containers) kind))
        {
            return Refused($"Telnerix applies a recommendation to the workload that owns the pods, and a {workload.Kind} is none.");
        }

        ResourceManifest manifest = await dispatcher.QueryAsync<ResourceManifest>(
            new GetResourceManifest
            {
                Context = query.Context,
                Kind = workload.Kind,
                ApiVersion = kind.ApiVersion,
                Namespace = workload.Namespace,
                Name = workload.Name,
            },
            cancellationToken);

        // A refusal from the manifest query is passed back unchanged, so Yaml is only read when
        // none was returned.
        if (manifest.Refusal is { } refusal)
        {
            return new RightsizedManifest { Refusal = refusal };
        }

        string yaml = manifest.Yaml!;
        ManifestDocuments parsed = reader.ReadDocuments(yaml);

        // A syntax error, zero or several documents, or a root that is not a mapping all lead to
        // an Unsupported refusal.
        if (parsed.Syntax is not null || parsed.Documents is not { Count: 1 } documents
            || documents[0] is not ManifestMapping document)
        {
            return Refused($"The manifest of the {workload.Kind} '{workload.Name}' is no single YAML document.");
        }

        // If the container path is absent, Rightsized returns the fetched YAML unchanged. Version
        // is copied from the fetched manifest.
        RightsizedManifest result = new()
        {
            Resource = new ResourceIdentity
            {
                ApiVersion = kind.ApiVersion,
                Kind = workload.Kind,
                Namespace = workload.Namespace,
                Name = workload.Name,
            },
            Yaml = Rightsized(yaml, document, kind.Containers, QuantitiesOf(query.Containers)),
            Version = manifest.Version,
        };

        // Only a Pod autoscaler, whose own sizing reads the request a change would erase.
        result = result with
        {
            UtilizationAutoscalers = TheScaled.Contains(workload.Kind)
                ? await UtilizationAutoscalersAsync(query.Context, workload, cancellationToken)
                : [],
            RecreatesPods = TheRecreating.Contains(workload.Kind),
        };

        return result;
    }

    /// <summary>
    /// Keys recommendations by container name, and a later view with the same name overwrites an
    /// earlier one. A view without Recommended is skipped. A view whose values are all null still
    /// adds an empty list, which leaves that container untouched. CPU becomes millicores, so 250
    /// gives "250m". No CPU limit is ever emitted.
    /// </summary>
    private static Dictionary<string, IReadOnlyList<(string[] Path, string Quantity)>> QuantitiesOf(
        IReadOnlyList<RecommendationView> containers)
    {
        Dictionary<string, IReadOnlyList<(string[], string)>> result = new(StringComparer.Ordinal);

        foreach (RecommendationView view in containers)
        {
            RightsizingResourcesView? recommended = view.Recommended;
            if (recommended is null)
            {
                continue;
            }

            List<(string[], string)> quantities = [];
            if (recommended.CpuRequestMillicores is { } cpu)
            {
                quantities.Add((["resources", "requests", "cpu"], $"{cpu.ToString(CultureInfo.InvariantCulture)}m"));
            }

            if (recommended.MemoryRequestBytes is { } memoryRequest)
            {
                quantities.Add((["resources", "requests", "memory"], MemoryOf(memoryRequest)));
            }

            if (recommended.MemoryLimitBytes is { } memoryLimit)
            {
                quantities.Add((["resources", "limits", "memory"], MemoryOf(memoryLimit)));
            }

            result[view.Container] = quantities;
        }

        return result;
    }

    /// <summary>
    /// Each quantity either becomes an offset edit or sets blocked. In both cases the container
    /// tree is updated, so a fallback rewrite still carries every change. If anything blocked, the
    /// collected edits are discarded and the whole document goes through the writer, which drops
    /// the original formatting.
    /// </summary>
    private string Rightsized(
        string yaml,
        ManifestMapping document,
        string[] path,
        Dictionary<string, IReadOnlyList<(string[] Path, string Quantity)>> quantities)
    {
        // If the path doesn't reach a sequence, for example because the template has no
        // containers, nothing is changed.
        if (Find(document, path) is not ManifestSequence { } containers)
        {
            return yaml;
        }

        List<int> lines = ManifestOffsets.LineStarts(yaml);
        List<(int Offset, int End, string Text)> edits = [];
        bool blocked = false;

        // A mutable copy of the containers, so updated mappings can be put into a new sequence for
        // the fallback rewrite.
        List<ManifestNode> items = containers.Items.ToList();
        for (int index = 0; index < items.Count; index++)
        {
            // Non-mapping items, containers without a scalar name, and containers that have no
            // recommendation are left as they are.
            if (items[index] is not ManifestMapping container
                || container["name"] is not ManifestScalar { Text: string name }
                || !quantities.TryGetValue(name, out IReadOnlyList<(string[] Path, string Quantity)>? paths))
            {
                continue;
            }

            foreach ((string[] fieldPath, string text) in paths)
            {
                // A missing field, a non-scalar value, a scalar without a span, or a span that
                // InPlace rejects all force the full rewrite.
                if (Find(container, fieldPath) is ManifestScalar { Span: { } span } scalar
                    && InPlace(yaml, lines, span) is (int offset, int end))
                {
                    edits.Add((offset, end, text));
                }
                else
                {
                    blocked = true;
                }

                // The new value is set as a plain scalar even when an in-place edit was recorded.
                // This keeps the tree complete in case a later quantity blocks.
                container = With(container, fieldPath, new ManifestScalar { Text = text, IsPlain = true });
            }

            items[index] = container;
        }

        return blocked
            ? writer.Write(With(document, path, new ManifestSequence { Items = items }))
            : ManifestOffsets.Applied(yaml, edits);
    }

    /// <summary>
    /// The start and end offsets of the quantity's own bytes, or <see langword="null"/> when they do
    /// not lie on a single line or begin a block scalar.
    /// </summary>
    private static (int Offset, int End)? InPlace(string yaml, List<int> lines, ManifestSpan span)
    {
        // Values that span several lines, such as folded quoted scalars, cannot be swapped byte
        // for byte.
        if (span.End.Line != span.Start.Line)
        {
            return null;
        }

        int offset = ManifestOffsets.OffsetOf(lines, span.Start);
        // The end offset is clamped to the text length. An empty range, or one starting with a '>'
        // or '|' block indicator, is refused.
        int end = Math.Min(ManifestOffsets.OffsetOf(lines, span.End), yaml.Length);
        if (offset >= end || yaml[offset] is '>' or '|')
        {
            return null;
        }

        return (offset, end);
    }

    /// <summary>
    /// Walks one key per step and yields null once a step lands on anything that is not a mapping.
    /// An empty path returns the mapping itself.
    /// </summary>
    private static ManifestNode? Find(ManifestMapping mapping, string[] path)
    {
        ManifestNode? node = mapping;
        foreach (string step in path)
        {
            node = node is ManifestMapping inner ? inner[step] : null;
        }

        return node;
    }

    /// <summary>
    /// Sets the value at the path recursively through mapping.With at each level. A missing or
    /// non-mapping intermediate is replaced by an empty mapping, so ["resources","limits","memory"]
    /// on a container without limits creates limits holding only memory. An empty path returns the
    /// mapping unchanged.
    /// </summary>
    private static ManifestMapping With(ManifestMapping mapping, string[] path, ManifestNode value) =>
        path is [var head, .. var rest]
            ? rest.Length == 0
                ? mapping.With(head, value)
                : mapping.With(head, With(mapping[head] as ManifestMapping ?? new ManifestMapping { Fields = [] }, rest, value))
            : mapping;

    /// <summary>
    /// Uses the largest binary suffix that divides evenly. For example, 536870912 gives "512Mi",
    /// while 1610612736 is not a whole number of Gi and gives "1536Mi". Zero, negative values and
    /// non-multiples of 1024, such as 1000, are written as plain byte counts.
    /// </summary>
    private static string MemoryOf(long bytes) =>
        bytes > 0 && bytes % Gibi == 0
            ? $"{(bytes / Gibi).ToString(CultureInfo.InvariantCulture)}Gi"
            : bytes > 0 && bytes % Mebi == 0
                ? $"{(bytes / Mebi).ToString(CultureInfo.InvariantCulture)}Mi"
                : bytes > 0 && bytes % Kibi == 0
                    ? $"{(bytes / Kibi).ToString(CultureInfo.InvariantCulture)}Ki"
                    : bytes.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Those of the workload's autoscalers that size a container against CPU or memory — the only
    /// ones a resources change feeds back into.
    /// </summary>
    private async Task<IReadOnlyList<string>> UtilizationAutoscalersAsync(
        string context, WorkloadReference workload, CancellationToken cancellationToken)
    {
        string kind = ResourceKinds.HorizontalPodAutoscalers.Name;
        // Lists every autoscaler in the workload's namespace. The filter below keeps only those
        // whose StatusReference equals Kind/Name, for example "Deployment/web".
        ResourceList listed = await dispatcher.QueryAsync<ResourceList>(
            new ListResources { Context = context, Kind = kind, Namespace = workload.Namespace },
            cancellationToken);

        string target = $"{workload.Kind}/{workload.Name}";
        List<string> names = [];
        foreach (ResourceSummaryView autoscaler in listed.Items.Where(item => item.StatusReference == target))
        {
            // Each matching autoscaler's manifest is fetched separately. A null Yaml or a manifest
            // the reader can't read is skipped without error.
            string? yaml = (await dispatcher.QueryAsync<ResourceManifest>(
                new GetResourceManifest
                {
                    Context = context,
                    Kind = kind,
                    Namespace = workload.Namespace,
                    Name = autoscaler.Name,
                },
                cancellationToken)).Yaml;

            if (yaml is not null && reader.Read(yaml).Manifest is { } manifest && MeasuresUtilization(manifest.Body))
            {
                names.Add(autoscaler.Name);
            }
        }

        return names;
    }

    /// <summary>
    /// True when any metric names cpu or memory with a target type of Utilization. AverageValue
    /// targets and other metric types do not count. When a metric has both fields, resource is
    /// checked and containerResource is not.
    /// </summary>
    private static bool MeasuresUtilization(ManifestMapping autoscaler) =>
        Find(autoscaler, ["spec", "metrics"]) is ManifestSequence { } metrics && metrics.Items.OfType<ManifestMapping>()
            .Any(metric => (metric["resource"] ?? metric["containerResource"]) is ManifestMapping { } resource
                && resource["name"] is ManifestScalar { Text: "cpu" or "memory" }
                && Find(resource, ["target", "type"]) is ManifestScalar { Text: "Utilization" });

    /// <summary>
    /// Every refusal this handler creates itself has the Unsupported kind.
    /// </summary>
    private static RightsizedManifest Refused(string message) => new()
    {
        Refusal = new ResourceManifestRefusal { Kind = ResourceManifestRefusalKind.Unsupported, Message = message },
    };
}
