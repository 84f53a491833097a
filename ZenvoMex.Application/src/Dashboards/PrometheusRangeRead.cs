/*
 * Records for a Prometheus range query: an ask carries query text, a time window and a step; a
 * read carries the returned series, an optional error and a Cut flag; a sample is one timestamped
 * value.
 */
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Domain.Dashboards;

namespace ZenvoMex.Application.Dashboards;

public readonly record struct PrometheusSample
{
    public required DateTimeOffset At { get; init; }

    public required double Value { get; init; }
}

public sealed record PrometheusRangeAsk
{
    public required string Query { get; init; }

    public required DateTimeOffset Start { get; init; }

    public required DateTimeOffset End { get; init; }

    public required TimeSpan Step { get; init; }
}

public sealed record PrometheusRangeRead
{
    /// <summary>
    /// This shared instance is the only shown way to get Answered set to false.
    /// </summary>
    public static PrometheusRangeRead Unanswered { get; } = new PrometheusRangeRead { Answered = false };

    public bool Answered { get; init; } = true;

    public string? Error { get; init; }

    public IReadOnlyList<PrometheusSeriesRead> Series { get; init; } = Array.Empty<PrometheusSeriesRead>();

    public bool Cut { get; init; }

    /// <summary>
    /// Failed keeps Answered true and Series empty, so Error being set is what separates a failure
    /// from an unanswered read. A null or whitespace message throws.
    /// </summary>
    public static PrometheusRangeRead Failed(string error)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(error);

        return new PrometheusRangeRead { Error = error };
    }
}
