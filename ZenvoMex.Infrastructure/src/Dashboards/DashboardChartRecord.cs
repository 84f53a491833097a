/*
 * Holds one dashboard chart's identifier, title, query, format and legend, and all five must be
 * set when an instance is created.
 */
namespace ZenvoMex.Infrastructure.Dashboards;

/// <summary>A dashboard chart as stored on disk.</summary>
internal sealed record DashboardChartRecord
{
    public required Guid Id { get; init; }
    public required string Title { get; init; }
    public required string Query { get; init; }
    public required string Format { get; init; }
    public required string Legend { get; init; }
}
