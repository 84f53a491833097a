namespace ZenvoMex.Application.Dashboards;

using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Domain.Dashboards;

/// <summary>
/// Checks a module makes as a person types, before a command is sent. They use the same rules
/// <see cref="DashboardRules" /> applies inside the commands, so a form and a command refuse alike.
/// A refusal is answered as <see cref="DashboardRefusalKind" />, so the caller needs no reference
/// to the domain.
/// </summary>
public static class DashboardChecks
{
    /// <summary>
    /// The longest name accepted; it may not hold more than this many characters.
    /// </summary>
    public const int MaxNameLength = DashboardRules.MaxNameLength;

    /// <summary>
    /// The longest title accepted; it may not hold more than this many characters.
    /// </summary>
    public const int MaxTitleLength = DashboardRules.MaxTitleLength;

    /// <summary>
    /// The longest query accepted; it may not hold more than this many characters.
    /// </summary>
    public const int MaxQueryLength = DashboardRules.MaxQueryLength;

    /// <summary>
    /// The most charts a dashboard may hold.
    /// </summary>
    public const int MaxCharts = DashboardRules.MaxCharts;

    /// <summary>
    /// The most series one chart may combine.
    /// </summary>
    public const int MaxSeries = DashboardRules.MaxSeries;

    /// <summary>
    /// Checks a name for a dashboard. It refuses a name the rules refuse, then one that one of
    /// <paramref name="others" /> already bears, ignoring case and surrounding white space.
    /// </summary>
    /// <param name="name">The name a dashboard is to bear.</param>
    /// <param name="others">The names the other dashboards bear.</param>
    /// <returns>How the name is refused; none when it is accepted.</returns>
    public static DashboardRefusalKind? NameRefusal(string name, IEnumerable<string> others)
    {
        // A null name is not checked here; it reaches the rules and the trims below as it is.
        ArgumentNullException.ThrowIfNull(others);
        // The rules are asked first, so a name they refuse is reported that way even when it is
        // also taken. Both sides are trimmed and compared ordinally without case, so "Ops " and
        // "ops" clash.
        return DashboardRules.NameRefusal(name) is DashboardRefusal refusal
            ? DashboardViews.KindOf(refusal)
            : others.Any(other => string.Equals(other.Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase))
                ? DashboardRefusalKind.NameTaken
                : null;
    }

    /// <summary>
    /// Checks a chart's title, naming how a title is refused. The check
    /// <see cref="DashboardViews.RefusalOf" /> makes first.
    /// </summary>
    /// <param name="title">The title a chart is to bear.</param>
    /// <returns>How the title is refused; none when it is accepted.</returns>
    public static DashboardRefusalKind? TitleRefusal(string title) =>
        DashboardRules.TitleRefusal(title) is DashboardRefusal refusal ? DashboardViews.KindOf(refusal) : null;

    /// <summary>
    /// Checks a chart's query, naming how a query is refused. The check
    /// <see cref="DashboardViews.RefusalOf" /> makes second.
    /// </summary>
    /// <param name="query">The query a chart is to bear.</param>
    /// <returns>How the query is refused; none when it is accepted.</returns>
    public static DashboardRefusalKind? QueryRefusal(string query) =>
        DashboardRules.QueryRefusal(query) is DashboardRefusal refusal ? DashboardViews.KindOf(refusal) : null;
}

/// <summary>
/// Shapes domain dashboards into the views this layer answers with.
/// </summary>
internal static class DashboardViews
{
    /// <summary>
    /// Shapes a dashboard and its charts as read.
    /// </summary>
    public static DashboardView ViewOf(Dashboard dashboard) =>
        new()
        {
            Id = dashboard.Id,
            Name = dashboard.Name,
            Charts = dashboard.Charts.Select(ViewOf).ToArray(),
        };

    /// <summary>
    /// Shapes a dashboard chart as read.
    /// </summary>
    public static DashboardChartView ViewOf(DashboardChart chart) =>
        new()
        {
            Id = chart.Id,
            Title = chart.Title,
            Query = chart.Query,
            Format = (DashboardChartFormatKind)chart.Format,
            Legend = chart.Legend,
        };

    /// <summary>
    /// Shapes a domain refusal into the kind a module is to show.
    /// </summary>
    public static DashboardRefusalKind KindOf(DashboardRefusal refusal) => Enum.Parse<DashboardRefusalKind>(refusal.ToString());

    /// <summary>
    /// The reason, if any, the given chart may not join a dashboard; none, when it may join.
    /// </summary>
    public static DashboardRefusal? RefusalOf(DashboardChartDraft draft) =>
        DashboardRules.TitleRefusal(draft.Title) ?? DashboardRules.QueryRefusal(draft.Query);

    /// <summary>
    /// A chart built from the given draft under the given id.
    /// </summary>
    public static DashboardChart ChartOf(Guid id, DashboardChartDraft draft) =>
        new()
        {
            Id = id,
            Title = draft.Title,
            Query = draft.Query,
            Format = Enum.IsDefined(draft.Format) ? (DashboardChartFormat)draft.Format : DashboardChartFormat.Number,
            Legend = draft.Legend,
        };
}
