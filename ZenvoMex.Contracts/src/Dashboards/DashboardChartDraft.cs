namespace ZenvoMex.Contracts.Dashboards;

/// <summary>What the form sends to add or replace one chart.</summary>
/// <remarks>
/// The query is rejected here, before anything reads or writes — a panel naming a query the
/// Monitoring source cannot run would be saved once and then fail every refresh.
/// </remarks>
public sealed record DashboardChartDraft
{
    /// <summary>The chart's name.</summary>
    public required string Title { get; init; }

    /// <summary>The Prometheus expression.</summary>
    public required string Query { get; init; }

    /// <summary>How to read the samples.</summary>
    public required DashboardChartFormatKind Format { get; init; }

    /// <summary>
    /// The series to draw, one per line — each either the exact label value Prometheus reports
    /// under the query's own names, or the provider's native label placeholder — empty meaning
    /// the query's natural label.
    /// </summary>
    public string Legend { get; init; } = string.Empty;
}
