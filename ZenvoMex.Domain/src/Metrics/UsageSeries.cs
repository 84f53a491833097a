using System.Linq;

namespace ZenvoMex.Domain.Metrics;

/// <summary>One point of an usage series: the average and the peak a sampling saw.</summary>
public sealed record UsagePoint
{
    /// <summary>The moment of the point.</summary>
    public required DateTimeOffset At { get; init; }

    public required Cpu AverageCpu { get; init; }
    public required Cpu MaxCpu { get; init; }
    public required Memory AverageMemory { get; init; }
    public required Memory MaxMemory { get; init; }

    /// <summary>The read-outs the averages hold.</summary>
    public int Samples { get; init; } = 1;

    /// <summary>
    /// One point out of the points of a sampling: its averages weigh the samples
    /// every read-out weighs -- averaging the averages again would weigh every slot
    /// of the series as if every one had seen as many read-outs as each other.
    /// </summary>
    public static UsagePoint Merge(DateTimeOffset at, IReadOnlyCollection<UsagePoint> points)
    {
        ArgumentNullException.ThrowIfNull(points);

        // An empty bucket is rejected, since it has no average and no max.
        if (points.Count == 0)
        {
            throw new ArgumentException("A bucket holds at least one point.", nameof(points));
        }

        // The sum of samples is kept as a long so that many points with large counts do not
        // overflow while summing.
        var samples = 0L;
        var cpu = 0m;
        var memory = 0m;

        foreach (var point in points)
        {
            samples += point.Samples;
            // The cast to decimal is done before multiplying so the weighted sum keeps every
            // digit: 100m over 3 samples and 400m over 1 sample give 700 over 4, so 175m.
            cpu += (decimal) point.AverageCpu.Millicores * point.Samples;
            memory += (decimal) point.AverageMemory.Bytes * point.Samples;
        }

        // Maxima are taken as they stand, since the peak of a bucket is the highest peak among its
        // points; a point with zero samples would cause division by zero here.
        return new UsagePoint
        {
            At = at,
            AverageCpu = Cpu.FromMillicores((long) Math.Round(cpu / samples, MidpointRounding.AwayFromZero)),
            MaxCpu = points.Max(point => point.MaxCpu),
            AverageMemory = Memory.FromBytes((long) Math.Round(memory / samples, MidpointRounding.AwayFromZero)),
            MaxMemory = points.Max(point => point.MaxMemory),
            Samples = (int) samples,
        };
    }
}

/// <summary>An usage series of one window: its points, from the oldest to the newest.</summary>
public sealed record UsageSeries
{
    /// <summary>The key of the series.</summary>
    public required UsageSeriesKey Key { get; init; }

    /// <summary>The samples of the window.</summary>
    public required IReadOnlyList<UsagePoint> Samples { get; init; }

    /// <summary>The five-minute averages the samples roll up to.</summary>
    public required IReadOnlyList<UsagePoint> FiveMinutes { get; init; }

    /// <summary>The hourly averages of the window.</summary>
    public required IReadOnlyList<UsagePoint> Hours { get; init; }
}

/// <summary>
/// The key of an usage series: the cluster, a node or one container of a workload.
/// Its text is Cluster, Node/name or Container/namespace/kind/name/container -- no
/// name in it may hold a '/'.
/// </summary>
public sealed record UsageSeriesKey
{
    const char Separator = '/';
    const string ClusterName = "Cluster";
    const string NodeName = "Node";
    const string ContainerName = "Container";

    UsageSeriesKey(UsageSeriesKind kind, string value)
    {
        Kind = kind;
        Value = value;
    }

    /// <summary>The series of the whole cluster.</summary>
    public static UsageSeriesKey Cluster { get; } = new(UsageSeriesKind.Cluster, ClusterName);

    public UsageSeriesKind Kind { get; }

    /// <summary>Cluster, Node/name or Container/namespace/kind/name/container.</summary>
    public string Value { get; }

    public static UsageSeriesKey Node(string name) => new(UsageSeriesKind.Node, $"{NodeName}{Separator}{Checked(name, nameof(name))}");

    public static UsageSeriesKey Container(WorkloadReference workload, string container)
    {
        ArgumentNullException.ThrowIfNull(workload);

        // For example, namespace a, kind Deployment, name web and container app give
        // "Container/a/Deployment/web/app".
        return new(UsageSeriesKind.Container, string.Join(Separator,
            ContainerName,
            Checked(workload.Namespace, nameof(workload)),
            Checked(workload.Kind, nameof(workload)),
            Checked(workload.Name, nameof(workload)),
            Checked(container, nameof(container))));
    }

    /// <summary>
    /// The key a text holds. Null for anything that is none: a key that does not
    /// parse is not mistaken for a node or a workload.
    /// </summary>
    public static UsageSeriesKey? Parse(string? text)
    {
        var parts = (text ?? string.Empty).Split(Separator);

        // Empty parts are rejected, so "Node/" or "Node//x" never parse.
        if (parts.Any(string.IsNullOrEmpty))
        {
            return null;
        }

        return parts switch
        {
            [ClusterName] => Cluster,
            [NodeName, var node] => Node(node),
            [ContainerName, var @namespace, var workloadKind, var workloadName, var container]
                => Container(new WorkloadReference { Namespace = @namespace, Kind = workloadKind, Name = workloadName }, container),
            _ => null,
        };
    }

    public override string ToString() => Value;

    /// <summary>
    /// A name must be non-empty and free of '/', so that Parse can split the text back into exactly
    /// the parts it was built from.
    /// </summary>
    static string Checked(string name, string parameter)
    {
        ArgumentException.ThrowIfNullOrEmpty(name, parameter);

        if (name.Contains(Separator, StringComparison.Ordinal))
        {
            throw new ArgumentException($"The name '{name}' of a series holds '{Separator}'.", parameter);
        }

        return name;
    }
}
