namespace ZenvoMex.Domain.Dashboards;

/// <summary>
/// The pure rules of dashboards: the limits of their ground — both
/// ends of the chain, and the caps the picture can hold — and the single
/// formal rules the value is built on and the shell shows.
/// </summary>
public static class DashboardRules
{
    /// <summary>The most letters a name holds — the tab says no more.</summary>
    public const int MaxNameLength = 80;

    /// <summary>The most letters a title holds — its head says no more.</summary>
    public const int MaxTitleLength = 80;

    /// <summary>The most letters a PromQL query holds — the prompt says no more.</summary>
    public const int MaxQueryLength = 4_000;

    /// <summary>The most charts a dashboard holds — the picture holds no more.</summary>
    public const int MaxCharts = 24;

    /// <summary>
    /// The most series a chart is drawn with — a range query's is cut short
    /// at it rather than refused, and an instant's result is never over it.
    /// </summary>
    public const int MaxSeries = 20;

    /// <summary>The rule for the name a dashboard is asked by — nothing when it is admissible.</summary>
    public static DashboardRefusal? NameRefusal(string name)
    {
        // Null or whitespace gives NameRequired. Length counts UTF-16 units of the trimmed text,
        // so a character outside the basic plane counts as two.
        return string.IsNullOrWhiteSpace(name)
            ? DashboardRefusal.NameRequired
            : name.Trim().Length > MaxNameLength
                ? DashboardRefusal.NameTooLong
                : null;
    }

    /// <summary>The rule for a name considering the names the other dashboards hold — nothing when it is admissible.</summary>
    /// <exception cref="ArgumentNullException">On a null collection of names.</exception>
    public static DashboardRefusal? NameRefusal(string name, IEnumerable<Dashboard> others)
    {
        ArgumentNullException.ThrowIfNull(others);
        // Empty and overlong names are refused before any comparison, so a null name never reaches
        // Trim.
        if (NameRefusal(name) is { } refusal)
        {
            return refusal;
        }

        var trimmed = name.Trim();
        // Compared ordinally, ignoring case, so "Nodes" is taken by "nodes". The held names are
        // already trimmed by the Name init. A dashboard being renamed must be left out of others,
        // or its own name is refused.
        return others.Any(other => string.Equals(other.Name, trimmed, StringComparison.OrdinalIgnoreCase))
            ? DashboardRefusal.NameTaken
            : null;
    }

    /// <summary>The rule for the title of a chart — nothing when it is admissible.</summary>
    public static DashboardRefusal? TitleRefusal(string title)
    {
        // Same pattern as the name: empty first, then the trimmed length against MaxTitleLength.
        return string.IsNullOrWhiteSpace(title)
            ? DashboardRefusal.TitleRequired
            : title.Trim().Length > MaxTitleLength
                ? DashboardRefusal.TitleTooLong
                : null;
    }

    /// <summary>The rule for the PromQL of a chart — nothing when it is admissible.</summary>
    public static DashboardRefusal? QueryRefusal(string query)
    {
        // Same pattern again: a query of 4,000 characters after trimming is held, and one of 4,001
        // is refused.
        return string.IsNullOrWhiteSpace(query)
            ? DashboardRefusal.QueryRequired
            : query.Trim().Length > MaxQueryLength
                ? DashboardRefusal.QueryTooLong
                : null;
    }
}
