using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Application.Dashboards;

/// <summary>
/// Runs a query through Prometheus's own HTTP API, connected the way this client's requests to the cluster are connected (<c>MAIN.md</c> "Metrics Dashboards").
///
/// Reads only - a query answers with numbers the caller draws, never with anything the caller asked Prometheus to keep.
/// </summary>
public interface IPrometheusQueries
{
    /// <summary>Runs one range query (<c>resources/prometheus.md#panel-dialogs</c>)</summary>
    /// <remarks>
    /// Never throws: a cluster that does not answer 2xx is the outcome.
    /// </remarks>
    /// <param name="context">The context the endpoint was reached through - names the proxied reads</param>
    /// <param name="endpoint">How to reach Prometheus</param>
    /// <param name="ask">What to ask, usually already clamped to the query's range</param>
    /// <param name="cancellationToken">Whether to stop reading</param>
    Task<PrometheusRangeRead> RangeAsync(string context, PrometheusEndpoint endpoint, PrometheusRangeAsk ask, CancellationToken cancellationToken);
}
