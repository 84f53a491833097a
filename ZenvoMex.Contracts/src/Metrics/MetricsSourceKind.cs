namespace ZenvoMex.Contracts.Metrics;

/// <summary>Which source usage history is read from. The members mirror the domain's by name.</summary>
public enum MetricsSourceKind
{
    Automatic,
    Prometheus,
    Sampled,
}
