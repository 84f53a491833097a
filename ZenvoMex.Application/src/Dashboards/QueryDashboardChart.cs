using System.Diagnostics.CodeAnalysis;
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Contracts.Metrics;

namespace ZenvoMex.Application.Dashboards;

/// <summary>
/// Asks what a dashboard's chart reads from its data source.
/// </summary>
public sealed record QueryDashboardChart : IQuery<DashboardChartReadView>
{
    /// <summary>
    /// Kept public and parameterless so callers build the query with an initializer of its required
    /// members.
    /// </summary>
    public QueryDashboardChart() { }

    /// <summary>
    /// A record's copy constructor must set every required member, so this attribute lets `with`
    /// copies compile; a member added to the record has to be copied here too.
    /// </summary>
    [SetsRequiredMembers]
    private QueryDashboardChart(QueryDashboardChart original)
    {
        // Copies each member as it stands, so a `with` copy keeps the same context, expression,
        // legend and window.
        Context = original.Context;
        Query = original.Query;
        Legend = original.Legend;
        Window = original.Window;
    }

    /// <summary>The context the chart's source is reached in.</summary>
    public required string Context { get; init; }

    /// <summary>The PromQL expression the chart charts.</summary>
    public required string Query { get; init; }

    /// <summary>A label on the series to show as their name, instead of the full labelling.</summary>
    public string Legend { get; init; } = string.Empty;

    /// <summary>The time range the chart reads.</summary>
    public required UsageWindow Window { get; init; }
}
