/*
 * Holds a read-only list of dashboard records, plus one shared empty instance.
 */
namespace ZenvoMex.Infrastructure.Dashboards;

internal sealed record DashboardsRecord
{
    public required IReadOnlyList<DashboardRecord> Dashboards { get; init; }

    public static DashboardsRecord Empty { get; } = new() { Dashboards = [] };
}
