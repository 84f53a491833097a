namespace ZenvoMex.Infrastructure.Prometheus;

/// <summary>What Prometheus's HTTP API answers: a status, and the data or the error.</summary>
internal sealed record PrometheusResponse
{
    /// <summary><c>success</c> or <c>error</c>.</summary>
    public required string Status { get; init; }

    /// <summary>The result, on a success.</summary>
    public PrometheusData? Data { get; init; }

    /// <summary>The kind of error, on an error (<c>bad_data</c>, <c>timeout</c>, ...).</summary>
    public string? ErrorType { get; init; }

    /// <summary>What Prometheus said went wrong, on an error.</summary>
    public string? Error { get; init; }
}
