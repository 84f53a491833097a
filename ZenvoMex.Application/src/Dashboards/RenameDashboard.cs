using System.Diagnostics.CodeAnalysis;
using Jalronor.Sdk.Application.Commands;
using ZenvoMex.Contracts.Dashboards;

namespace ZenvoMex.Application.Dashboards;

/// <summary>
/// Renames a dashboard.
/// </summary>
public sealed record RenameDashboard : ICommand<DashboardChangeView>
{
    public RenameDashboard() { }

    /// <summary>
    /// The copy constructor sets both required members so `with` copies of the command compile; a
    /// new member must be copied here as well.
    /// </summary>
    [SetsRequiredMembers]
    private RenameDashboard(RenameDashboard original)
    {
        Dashboard = original.Dashboard;
        Name = original.Name;
    }

    /// <summary>The dashboard that is renamed.</summary>
    public required Guid Dashboard { get; init; }

    /// <summary>What it is called now.</summary>
    public required string Name { get; init; }
}
