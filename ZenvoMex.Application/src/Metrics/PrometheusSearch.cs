using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Application.Metrics;

/// <summary>What a search of a cluster for Prometheus found: the endpoints that answered, and whether any was
/// forbidden to ask.</summary>
public sealed record PrometheusSearch
{
    /// <summary>The endpoints that answered, in the order the search ranks them.</summary>
    public IReadOnlyList<PrometheusEndpoint> Endpoints { get; init; } = [];

    /// <summary>Whether a candidate was there but the cluster forbade asking it.</summary>
    public bool Forbidden { get; init; }

    /// <summary>No search ran: nothing was found.</summary>
    public static PrometheusSearch None { get; } = new();

    /// <summary>The search did not reach the cluster: nothing was found.</summary>
    public static PrometheusSearch NotReached { get; } = new();
}
