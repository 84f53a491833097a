using ZenvoMex.Application.Dashboards;
using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Application.Metrics;

/// <summary>
/// Finds Prometheus in the context - for the dashboards (<c>MAIN.md</c> "Metrics Dashboards" "Scope") and the namespace screen
/// (<c>resources/prometheus.md#panel-dialogs</c>).
///
/// One port for the search, beside the queries themselves (<see cref="IPrometheusQueries"/>) - where Prometheus is found is decided in one place per context instead of by each reader for itself (<c>descriptors.md</c>
/// "Rules for reading").
/// </summary>
public interface IClusterPrometheus
{
    /// <summary>Whether a search can run (<c>cluster-component-queries.md</c> "Read Discipline")</summary>
    bool CanSearch { get; }

    /// <summary>Finds the Prometheus the context serves (<c>prometheus.md</c> "Metrics")</summary>
    /// <remarks>
    /// Never throws: the cluster not answering and a search that found nothing are the same answer.
    /// </remarks>
    /// <param name="context">The context the search runs within</param>
    /// <param name="cancellationToken">Whether to stop reading</param>
    Task<PrometheusSearch> SearchAsync(string context, CancellationToken cancellationToken);

    /// <summary>A reader of the usage history stored per namespace, over the endpoint a search found</summary>
    /// <remarks>
    /// What a suggestion is read against has to be what the live value came from, so the history stands on the same search's answer and its reader opens nothing of its own (<c>MAIN.md</c> "Historic Usage Data").
    /// </remarks>
    /// <param name="context">The context the reads are proxied through</param>
    /// <param name="endpoint">The Prometheus endpoint the search found</param>
    IUsageHistorySource HistoryOf(string context, PrometheusEndpoint endpoint);
}
