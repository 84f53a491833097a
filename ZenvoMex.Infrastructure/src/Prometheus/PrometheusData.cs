namespace ZenvoMex.Infrastructure.Prometheus;

/// <summary>A result and its series.</summary>
internal sealed record PrometheusData
{
    /// <summary>
    /// Required, so an answer's data without a result type fails to read.
    /// </summary>
    public required string ResultType { get; init; }

    /// <summary>
    /// Defaults to empty so a missing result reads as no series.
    /// </summary>
    public IReadOnlyList<PrometheusResult> Result { get; init; } = [];
}
