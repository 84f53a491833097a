namespace ZenvoMex.Contracts.Dashboards;

/// <summary>The result of adding, removing, or renaming a dashboard.</summary>
/// <remarks>
/// <see cref="Dashboard"/> is null exactly when a <see cref="Refusal"/> is set. The only answer
/// that carries neither is a removal that found nothing to remove — removing a dashboard that is
/// already gone wanted the same state the page asked for, so it is performed rather than refused.
/// </remarks>
public sealed record DashboardChangeView
{
    /// <summary>The dashboard as the local store now holds it, or null.</summary>
    public DashboardView? Dashboard { get; init; }

    /// <summary>Why nothing changed, or null.</summary>
    public DashboardRefusalKind? Refusal { get; init; }
}
