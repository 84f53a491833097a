namespace ZenvoMex.Domain.Dashboards;

/// <summary>Display formats a dashboard chart supports. Charts carry only numbers, never a unit alongside them.</summary>
public enum DashboardChartFormat
{
    /// <summary>A bare number.</summary>
    Number,
    /// <summary>A 0-to-1 ratio, drawn as a percentage.</summary>
    Percent,
    /// <summary>CPU cores.</summary>
    Cores,
    /// <summary>Bytes, drawn with binary prefixes.</summary>
    Bytes,
    /// <summary>A rate per second, such as a byte or request rate.</summary>
    PerSecond,
}

/// <summary>Why a change to the dashboard library was refused.</summary>
public enum DashboardRefusal
{
    /// <summary>The dashboard needs a name.</summary>
    NameRequired,
    /// <summary>The dashboard name is too long.</summary>
    NameTooLong,
    /// <summary>That name is already used by another dashboard.</summary>
    NameTaken,
    /// <summary>The chart needs a title.</summary>
    TitleRequired,
    /// <summary>The chart title is too long.</summary>
    TitleTooLong,
    /// <summary>The chart needs a query.</summary>
    QueryRequired,
    /// <summary>The query is too long.</summary>
    QueryTooLong,
    /// <summary>The dashboard holds too many charts.</summary>
    TooManyCharts,
    /// <summary>There is no dashboard with that identifier.</summary>
    Missing,
}
