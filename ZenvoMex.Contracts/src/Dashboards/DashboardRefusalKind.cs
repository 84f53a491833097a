namespace ZenvoMex.Contracts.Dashboards;

/// <summary>
/// Why a dashboard or chart change was refused. The members stand in the domain's order, which
/// the application converts from by number.
/// </summary>
public enum DashboardRefusalKind
{
    NameRequired,
    NameTooLong,
    NameTaken,
    TitleRequired,
    TitleTooLong,
    QueryRequired,
    QueryTooLong,
    TooManyCharts,
    Missing,
}
