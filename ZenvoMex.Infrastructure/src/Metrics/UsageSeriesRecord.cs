namespace ZenvoMex.Infrastructure.Metrics;

/// <summary>
/// One persisted series, its three tiers flattened the way <see cref="UsageChangeRecord.Samples"/>
/// is: six numbers a point (see <see cref="UsageHistoryRecords"/>).
/// </summary>
internal sealed record UsageSeriesRecord
{
    /// <summary>The raw samples of the last hour.</summary>
    public required IReadOnlyList<long> Samples { get; init; }

    /// <summary>The five-minute buckets of the last day.</summary>
    public required IReadOnlyList<long> FiveMinutes { get; init; }

    /// <summary>The hourly buckets of the week.</summary>
    public required IReadOnlyList<long> Hours { get; init; }
}
