namespace ZenvoMex.Contracts.Metrics;

/// <summary>Where usage figures came from. The first member is what an unset source reads as.</summary>
public enum UsageSourceKind
{
    /// <summary>The desktop's own samples of the metrics server.</summary>
    Sampled,

    Prometheus,

    /// <summary>The metrics server's current figures.</summary>
    MetricsServer,
}
