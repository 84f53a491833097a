using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>The change shaping a reported usage into the rows the page joins onto a listing, a figure with no
/// declaration to be a share of becoming none rather than an impossible division.</summary>
internal static class UsageRow
{
    /// <summary>The rows of the pods' usage, keyed by namespace and name.</summary>
    public static IReadOnlyDictionary<NamedResource, ResourceRowUsageView> OfPods(ResourceUsageView usage)
    {
        ArgumentNullException.ThrowIfNull(usage);
        // Figures are kept only when the usage is fully available. Otherwise every figure and the
        // metric stay null.
        var whole = usage.Availability == UsageAvailabilityKind.Available;
        var rows = new Dictionary<NamedResource, ResourceRowUsageView>();
        foreach (var reading in usage.Pods)
        {
            // Without full availability every pod is checked for a missing base. With it, only
            // pods whose metric is Ready are checked.
            var measured = !whole || reading.Metric == PodMetricKind.Ready;
            // A repeated namespace and name overwrites the earlier row.
            rows[new NamedResource { Namespace = reading.Namespace, Name = reading.Name }] = new()
            {
                Metric = whole ? reading.Metric : null,
                CpuMillicores = whole ? reading.CpuMillicores : null,
                MemoryBytes = whole ? reading.MemoryBytes : null,
                CpuShare = whole ? reading.CpuOfRequest : null,
                MemoryShare = whole ? reading.MemoryOfLimit : null,
                CpuDeclaredMillicores = whole ? Declared(reading.CpuRequestMillicores) : null,
                MemoryDeclaredBytes = whole ? Declared(reading.MemoryLimitBytes) : null,
                CpuBaseMissing = measured && (reading.CpuRequestMillicores is not { } cpuRequest || cpuRequest <= 0),
                MemoryBaseMissing = measured && (reading.MemoryLimitBytes is not { } memoryLimit || memoryLimit <= 0),
            };
        }

        return rows;
    }

    /// <summary>The rows of the nodes' usage, the shares taken against the allocatable capacity.</summary>
    public static IReadOnlyDictionary<NamedResource, ResourceRowUsageView> OfNodes(ResourceUsageView usage)
    {
        ArgumentNullException.ThrowIfNull(usage);
        var whole = usage.Availability == UsageAvailabilityKind.Available;
        var rows = new Dictionary<NamedResource, ResourceRowUsageView>();
        foreach (var reading in usage.Nodes)
        {
            var millicores = whole ? reading.CpuMillicores : null;
            var bytes = whole ? reading.MemoryBytes : null;
            rows[new NamedResource { Name = reading.Name }] = new()
            {
                CpuMillicores = millicores,
                MemoryBytes = bytes,
                CpuShare = ShareOf(millicores, reading.AllocatableCpuMillicores),
                MemoryShare = ShareOf(bytes, reading.AllocatableMemoryBytes),
                CpuDeclaredMillicores = whole ? Declared(reading.AllocatableCpuMillicores) : null,
                MemoryDeclaredBytes = whole ? Declared(reading.AllocatableMemoryBytes) : null,
                Pods = reading.Pods,
                PodCapacity = reading.AllocatablePods,
            };
        }

        return rows;
    }

    /// <summary>The number of <paramref name="amount"/> as a positive base, nothing where missing or not positive.</summary>
    private static long? Declared(long? amount) => amount is > 0L ? amount : null;

    /// <summary>The share of <paramref name="used"/> out of <paramref name="whole"/>, nothing where there is no whole.</summary>
    private static double? ShareOf(long? used, long whole) => used is { } value && whole > 0L ? (double)value / whole : null;
}
