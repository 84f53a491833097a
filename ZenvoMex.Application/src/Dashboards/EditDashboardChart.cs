namespace ZenvoMex.Application.Dashboards;

using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Domain.Dashboards;

/// <summary>
/// Gives a chart of a dashboard a title, query, format, and legend.
/// </summary>
public sealed record EditDashboardChart : ICommand<DashboardChangeView>
{
    /// <summary>
    /// The dashboard the chart belongs to.
    /// </summary>
    public required Guid Dashboard { get; init; }

    /// <summary>
    /// The chart to edit.
    /// </summary>
    public required Guid Chart { get; init; }

    /// <summary>
    /// What the chart is to become.
    /// </summary>
    public required DashboardChartDraft Edited { get; init; }
}
