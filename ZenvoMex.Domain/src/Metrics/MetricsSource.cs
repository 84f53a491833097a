namespace ZenvoMex.Domain.Metrics;

/// <summary>
/// How the program fills in the numbers the Metrics server does not report — a node's
/// CPU and memory in use, and the usage of each container.
/// </summary>
public sealed record MetricsSource
{
    /// <summary>
    /// The source chosen automatically, with no endpoint of its own.
    /// </summary>
    public static MetricsSource Automatic { get; } =
        new(MetricsSourceKind.Automatic, endpoint: null);

    /// <summary>
    /// The sampled source, with no endpoint of its own.
    /// </summary>
    public static MetricsSource Sampled { get; } =
        new(MetricsSourceKind.Sampled, endpoint: null);

    /// <summary>
    /// Private so that only Automatic, Sampled and Of can build a source, which keeps Endpoint set
    /// for the Prometheus kind and null for the other two.
    /// </summary>
    private MetricsSource(MetricsSourceKind kind, PrometheusEndpoint? endpoint)
    {
        Kind = kind;
        Endpoint = endpoint;
    }

    /// <summary>Which kind of source this is.</summary>
    public MetricsSourceKind Kind { get; }

    /// <summary>
    /// The Prometheus endpoint to read. <c>null</c> for <see cref="Automatic"/> and
    /// <see cref="Sampled"/>, which name none.
    /// </summary>
    public PrometheusEndpoint? Endpoint { get; }

    /// <summary>
    /// One specific Prometheus endpoint — for the configuration page, which lets the user
    /// name one.
    /// </summary>
    /// <param name="endpoint">The endpoint to read.</param>
    /// <returns>The source.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="endpoint"/> is <c>null</c>.</exception>
    public static MetricsSource Of(PrometheusEndpoint endpoint)
    {
        // Without this check a Prometheus source could exist with no endpoint, and its Endpoint
        // would then read null like the two kinds that name none.
        ArgumentNullException.ThrowIfNull(endpoint);

        // Each call makes a new instance, but as a record it still equals another source with the
        // same kind and an equal endpoint.
        return new MetricsSource(MetricsSourceKind.Prometheus, endpoint);
    }
}
