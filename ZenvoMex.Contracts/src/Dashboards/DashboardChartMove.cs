namespace ZenvoMex.Contracts.Dashboards;

/// <summary>Which way a chart moves among its dashboard's charts: Up is towards the first.</summary>
public enum DashboardChartMove
{
    Up,
    Down,
}
