using ZenvoMex.Application.Metrics;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Infrastructure.Kubernetes;

namespace ZenvoMex.Infrastructure.Prometheus;

/// <summary>
/// A cluster's Prometheus, reached through its Kubernetes.<para/>
/// HOW IT WORKS: <see cref="CanSearch"/> is <c>true</c>, so an application may search the cluster's
/// Services for one. <see cref="SearchAsync"/> hands that to <see cref="PrometheusDiscovery"/>;
/// <see cref="HistoryOf"/> builds a <see cref="PrometheusUsageHistory"/> over it.
/// </summary>
internal sealed class ClusterPrometheus(ClusterGateway gateway,
                                        ClusterMetrics metrics,
                                        PrometheusDiscovery discovery,
                                        TimeProvider time) : IClusterPrometheus
{
    /// <inheritdoc />
    public bool CanSearch => true;

    /// <inheritdoc />
    public async Task<PrometheusSearch> SearchAsync(string context, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(context);

        // A context the gateway has no client for cannot be searched, and reads as not reached
        // rather than failing.
        var client = gateway.ClientOf(context);
        if (client is null)
        {
            return PrometheusSearch.NotReached;
        }

        // A cluster whose Services cannot be asked for has no Prometheus this application can reach.
        try
        {
            // Awaited inside the try so a failure raised while searching reaches the filter below.
            return await discovery.SearchAsync(client, cancellationToken);
        }
        catch (Exception failure) when (PrometheusDiscovery.Unanswered(failure, cancellationToken))
        {
            // Only failures the discovery counts as unanswered become not reached; anything else,
            // and a cancellation the caller asked for when the filter excludes it, still
            // propagates.
            return PrometheusSearch.NotReached;
        }
    }

    /// <inheritdoc />
    public IUsageHistorySource HistoryOf(string context, PrometheusEndpoint endpoint)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(endpoint);

        // Each call builds a new history over the same gateway and clock; nothing is cached
        // between endpoints.
        return new PrometheusUsageHistory(gateway, metrics, context, endpoint, time);
    }
}
