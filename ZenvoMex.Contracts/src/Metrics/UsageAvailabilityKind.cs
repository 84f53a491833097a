namespace ZenvoMex.Contracts.Metrics;

/// <summary>Whether current usage could be read. The members mirror the domain's by name.</summary>
public enum UsageAvailabilityKind
{
    Available,
    MetricsServerMissing,
    Forbidden,
    Unreachable,
}
