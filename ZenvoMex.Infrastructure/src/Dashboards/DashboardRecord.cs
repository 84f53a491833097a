namespace ZenvoMex.Infrastructure.Dashboards;

/// <summary>An on-disk grid of charts in dashboards.json.</summary>
internal sealed record DashboardRecord
{
    public required Guid Id { get; init; }

    /// <summary>
    /// Names must differ from every other board's name in any casing, or the whole file is rejected
    /// as unreadable.
    /// </summary>
    public required string Name { get; init; }

    public required IReadOnlyList<DashboardChartRecord> Charts { get; init; }
}
