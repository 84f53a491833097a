namespace ZenvoMex.Application.Dashboards;

/// <summary>One series a range query answered: its labels and its samples.</summary>
public sealed record PrometheusSeriesRead
{
    /// <summary>The labels of the series, the metric's name among them.</summary>
    public IReadOnlyDictionary<string, string> Labels { get; init; } =
        new Dictionary<string, string>(StringComparer.Ordinal);

    /// <summary>The samples of the series, in the order they were answered.</summary>
    public IReadOnlyList<PrometheusSample> Samples { get; init; } = Array.Empty<PrometheusSample>();
}
