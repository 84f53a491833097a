namespace ZenvoMex.Ui.Components.Dashboards;

/// <summary>Why a dashboard chart has nothing to plot.</summary>
public enum DashboardChartEmptyKind
{
    /// <summary>Read, and the answer held no series.</summary>
    Nothing,

    /// <summary>Not read yet.</summary>
    NotRead,

    /// <summary>There is no Prometheus to read it from.</summary>
    NoPrometheus,
}
