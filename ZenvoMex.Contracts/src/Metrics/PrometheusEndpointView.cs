namespace ZenvoMex.Contracts.Metrics;

/// <summary>
/// Backend-neutral explanation for where one cluster metric series can be read from.
/// </summary>
public sealed record PrometheusEndpointView
{
    public required string Namespace { get; init; }

    public required string Service { get; init; }

    public required string Port { get; init; }

    /// <summary>
    /// Derived on every read, so it always tracks Namespace and Service; Port is not part of it,
    /// for example "monitoring/prometheus".
    /// </summary>
    public string Name => $"{Namespace}/{Service}";
}
