using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Application.Metrics;

/// <summary>
/// Where one cluster's metrics connection is remembered (<c>resources/prometheus.md#metrics-connection</c>).
///
/// One document for the whole store (<c>topology.md</c> "Available Resources"): all that is kept for one cluster is
/// that cluster's own connection, so a change touches that cluster's entry and no other. Independent of the dashboards document: the connection is what a board is read through, so the two stores do not reach into each other.
/// </summary>
public interface IMetricsSourceStore
{
    /// <summary>What is written for the cluster</summary>
    /// <remarks>
    /// Reading only - independent of whether Prometheus is running (<c>prometheus.md</c> "Confirmation").
    /// </remarks>
    /// <param name="context">The context the connection is filed under</param>
    /// <param name="cancellationToken">Whether to stop reading</param>
    /// <returns>The connection's record - empty when nothing was saved (`errors.md` "Prometheus")</returns>
    Task<MetricsSource> ReadAsync(string context, CancellationToken cancellationToken);

    /// <summary>Writes one cluster's whole record, leaving the other clusters' entries as they are</summary>
    /// <param name="context">The context the connection is filed under</param>
    /// <param name="source">The whole record - this cluster's entry</param>
    /// <param name="cancellationToken">Whether to stop</param>
    Task WriteAsync(string context, MetricsSource source, CancellationToken cancellationToken);

    /// <summary>Removes one cluster's entry (<c>prometheus.md</c> "Removal")</summary>
    /// <remarks>
    /// Idempotent - the entry may already be gone (`errors.md` "Prometheus") - and the other clusters' entries are rewritten as they were read.
    /// </remarks>
    /// <param name="context">The context whose entry is removed</param>
    /// <param name="cancellationToken">Whether to stop</param>
    Task DeleteAsync(string context, CancellationToken cancellationToken);
}
