namespace ZenvoMex.Contracts.Dashboards;

/// <summary>
/// How a chart's values are read. The members stand in the domain's order, which the application
/// converts from by number.
/// </summary>
public enum DashboardChartFormatKind
{
    Number,
    Percent,
    Cores,
    Bytes,
    PerSecond,
}
