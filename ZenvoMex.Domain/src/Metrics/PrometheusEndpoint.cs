using System;

namespace ZenvoMex.Domain.Metrics;

/// <summary>
/// Where a Prometheus-protocol API lives in the cluster: the service a
/// query/read is sent to, and the port that serves it. Pure value — no I/O.
/// </summary>
/// <remarks>
/// This is deliberately the *query* surface, not the target being scraped.
/// </remarks>
public sealed record PrometheusEndpoint
{
    /// <summary>
    /// The Prometheus Operator's service name for a Prometheus it runs.
    /// </summary>
    public const string OperatedService = "prometheus-operated";

    /// <summary>Namespace the Prometheus lives in.</summary>
    public required string Namespace { get; init; }

    /// <summary>
    /// Kubernetes Service that serves the Prometheus API, or
    /// <see cref="OperatedService"/> for an operator-run one.
    /// </summary>
    public required string Service { get; init; }

    /// <summary>
    /// Port by <em>name</em> (<c>web</c>), not number.
    /// </summary>
    public required string Port { get; init; }

    /// <summary><c>Namespace/Service</c> — the display form.</summary>
    public string Name => Namespace + "/" + Service;

    /// <summary>True for the operator-derived query surface rather than a configured one.</summary>
    public bool IsOperated => string.Equals(Service, OperatedService, StringComparison.Ordinal);
}
