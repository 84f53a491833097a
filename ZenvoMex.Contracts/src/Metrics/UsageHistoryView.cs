namespace ZenvoMex.Contracts.Metrics;

/// <summary>
/// Backend-neutral history for one cluster context.
/// </summary>
public sealed record UsageHistoryView
{
    public required string Context { get; init; }

    /// <summary>
    /// Window and Resolution are both required, so every history states its span and step even when
    /// Series is empty.
    /// </summary>
    public required UsageWindow Window { get; init; }

    public required TimeSpan Resolution { get; init; }

    public DateTimeOffset? Since { get; init; }

    /// <summary>
    /// Defaults to empty, not null, so a history with no data still enumerates safely.
    /// </summary>
    public IReadOnlyList<UsageSeriesView> Series { get; init; } = Array.Empty<UsageSeriesView>();

    /// <summary>
    /// Left unset, this takes the enum's default member; each series also carries its own Source.
    /// </summary>
    public UsageSourceKind Source { get; init; }

    /// <summary>
    /// Single source-named endpoint suggestion when no backend answered. Never a namespace list.
    /// </summary>
    public PrometheusEndpointView? Prometheus { get; init; }

    /// <summary>
    /// True when Prometheus was attempted but did not answer. Distinct from "not configured".
    /// </summary>
    public bool PrometheusUnanswered { get; init; }
}
