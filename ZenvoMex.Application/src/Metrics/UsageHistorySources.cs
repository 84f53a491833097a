/*
 * Answers a renderer's questions about where one cluster's usage history comes from: the stored
 * choice of source, and the Prometheus endpoints a search of that cluster turned up. Searches go
 * through the shared findings object, and the choice through its store. Each public call ends in
 * the same view, built by the private ViewOf. When the cluster's Prometheus cannot be searched,
 * every path behaves as if the sampled history were chosen and nothing were found.
 */
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Domain.Metrics;
using MetricsSource = ZenvoMex.Domain.Metrics.MetricsSource;
using SourceKind = ZenvoMex.Domain.Metrics.MetricsSourceKind;
using SourceViewKind = ZenvoMex.Contracts.Metrics.MetricsSourceKind;

namespace ZenvoMex.Application.Metrics;

/// <summary>Where a cluster's usage history comes from: the source chosen for it, and the
/// Prometheus endpoints a search of the cluster found.</summary>
internal sealed class UsageHistorySources
{
    private readonly IClusterPrometheus prometheus;
    private readonly IMetricsSourceStore choices;
    private readonly PrometheusFindings findings;

    public UsageHistorySources(IClusterPrometheus prometheus, IMetricsSourceStore choices, PrometheusFindings findings)
    {
        this.prometheus = prometheus;
        this.choices = choices;
        this.findings = findings;
    }

    public async Task<MetricsSourcesView> ViewAsync(string context, CancellationToken cancellationToken)
    {
        var choice = await choices.ReadAsync(context, cancellationToken);
        return ViewOf(context, choice, await FoundAsync(context, cancellationToken));
    }

    public async Task<MetricsSourcesView> SearchAgainAsync(string context, CancellationToken cancellationToken)
    {
        // When searching is impossible no search runs at all, and the view reports no endpoints
        // and the search's Forbidden flag from PrometheusSearch.None.
        var search = prometheus.CanSearch
            ? await findings.AgainAsync(context, () => prometheus.SearchAsync(context, CancellationToken.None), cancellationToken)
            : PrometheusSearch.None;

        // The stored choice is read after the search, so the view pairs the fresh findings with
        // the current choice.
        return ViewOf(context, await choices.ReadAsync(context, cancellationToken), search);
    }

    public async Task<MetricsSourcesView> ChooseAsync(string context, MetricsSource source, CancellationToken cancellationToken)
    {
        // The choice is written first, and the view is built from the source passed in rather than
        // from a second read of the store.
        await choices.WriteAsync(context, source, cancellationToken);
        return ViewOf(context, source, await FoundAsync(context, cancellationToken));
    }

    /// <summary>The Prometheus to read the history from, or null when the history is sampled.</summary>
    public async Task<PrometheusEndpoint?> EndpointOfAsync(string context, CancellationToken cancellationToken)
    {
        if (!prometheus.CanSearch)
        {
            return null;
        }

        var choice = await choices.ReadAsync(context, cancellationToken);
        // Any kind other than Prometheus or Sampled, as Automatic, takes the first endpoint the
        // search found, or null when it found none. For example, a search that found two endpoints
        // yields the first one in its list.
        return choice.Kind switch
        {
            SourceKind.Prometheus => choice.Endpoint,
            SourceKind.Sampled => null,
            _ => (await FoundAsync(context, cancellationToken)).Endpoints.FirstOrDefault(),
        };
    }

    public IUsageHistorySource HistoryOf(string context, PrometheusEndpoint endpoint) =>
        prometheus.HistoryOf(context, endpoint);

    public static PrometheusEndpointView ViewOf(PrometheusEndpoint endpoint) => new()
    {
        Namespace = endpoint.Namespace,
        Service = endpoint.Service,
        Port = endpoint.Port
    };

    /// <summary>
    /// A Prometheus view that names no endpoint is rejected with ArgumentException, and any kind
    /// besides Prometheus and Sampled maps to Automatic.
    /// </summary>
    public static MetricsSource SourceOf(MetricsSourceView view) => view.Kind switch
    {
        SourceViewKind.Prometheus => view.Prometheus is { } endpoint
            ? MetricsSource.Of(new PrometheusEndpoint
            {
                Namespace = endpoint.Namespace,
                Service = endpoint.Service,
                Port = endpoint.Port
            })
            : throw new ArgumentException("A source of a Prometheus names it.", nameof(view)),
        SourceViewKind.Sampled => MetricsSource.Sampled,
        _ => MetricsSource.Automatic,
    };

    private Task<PrometheusSearch> FoundAsync(string context, CancellationToken cancellationToken)
    {
        if (!prometheus.CanSearch)
        {
            return Task.FromResult(PrometheusSearch.None);
        }

        // The search delegate runs under CancellationToken.None, so the caller's token is handed
        // only to findings and not to the search itself.
        return findings.OfAsync(context, () => prometheus.SearchAsync(context, CancellationToken.None), cancellationToken);
    }

    private MetricsSourcesView ViewOf(string context, MetricsSource choice, PrometheusSearch search) => new()
    {
        Context = context,
        Chosen = !prometheus.CanSearch
            ? new MetricsSourceView { Kind = SourceViewKind.Sampled }
            : choice.Kind switch
            {
                SourceKind.Prometheus => new MetricsSourceView
                {
                    Kind = SourceViewKind.Prometheus,
                    Prometheus = ViewOf(choice.Endpoint!)
                },
                SourceKind.Sampled => new MetricsSourceView { Kind = SourceViewKind.Sampled },
                _ => new MetricsSourceView { Kind = SourceViewKind.Automatic },
            },
        Found = [.. search.Endpoints.Select(endpoint => ViewOf(endpoint))],
        Searchable = prometheus.CanSearch,
        Forbidden = search.Forbidden
    };
}
