namespace ZenvoMex.Domain.Dashboards;

/// <summary>
/// A dashboard: a named picture built out of a host's PromQL queries
/// — an ordered set of charts, each a query with a way of its
/// values. Nothing holds the samples but the host it points into: the
/// dashboard holds the questions. A value; every change leaves a new one.
/// </summary>
public sealed record Dashboard
{
    private readonly string _name;
    /// <summary>
    /// Defaults to empty, so a dashboard built without Charts holds none rather than null.
    /// </summary>
    private readonly IReadOnlyList<DashboardChart> _charts = [];

    /// <summary>Its identity — an id drawn ever since the first one written.</summary>
    public required Guid Id { get; init; }

    /// <summary>Its name — what the user asks it by.</summary>
    /// <exception cref="ArgumentException">On a name <see cref="DashboardRules.NameRefusal(string)"/> refuses.</exception>
    public required string Name
    {
        get => _name;
        init
        {
            if (DashboardRules.NameRefusal(value) is { } refusal)
            {
                throw new ArgumentException($"The name of a dashboard is refused: {refusal}.", nameof(Name));
            }

            // Stored trimmed. NameRefusal measured the trimmed length, so padding never counts
            // toward MaxNameLength.
            _name = value.Trim();
        }
    }

    /// <summary>Its charts — the ones it pictures, in the order they are drawn.</summary>
    /// <exception cref="ArgumentException">
    /// On more than <see cref="DashboardRules.MaxCharts"/> charts, or a chart held twice.
    /// </exception>
    public IReadOnlyList<DashboardChart> Charts
    {
        get => _charts;
        init
        {
            // A null list throws ArgumentNullException rather than an ArgumentException.
            ArgumentNullException.ThrowIfNull(value);
            if (value.Count > DashboardRules.MaxCharts)
            {
                throw new ArgumentException(
                    $"A dashboard holds at most {DashboardRules.MaxCharts} charts.", nameof(Charts));
            }

            // Only ids are compared, so two charts alike in all but id are both held. Two charts
            // sharing an id are refused.
            if (value.Select(chart => chart.Id).Distinct().Count() != value.Count)
            {
                throw new ArgumentException("A dashboard holds each chart once.", nameof(Charts));
            }

            _charts = value;
        }
    }

    /// <summary>
    /// Whether it holds so many charts that adding one is refused
    /// (<see cref="DashboardRules.MaxCharts"/>) — the shell then offers no
    /// way to add one.
    /// </summary>
    public bool IsFull => Charts.Count >= DashboardRules.MaxCharts;

    /// <summary>The chart of an id, or nothing when it pictures no chart with it.</summary>
    public DashboardChart? ChartOf(Guid id) => Charts.FirstOrDefault(chart => chart.Id == id);

    /// <summary>
    /// A dashboard that also holds a chart — added at the end.
    /// </summary>
    /// <exception cref="ArgumentException">
    /// On a chart whose identity it already holds.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// When it already holds so many charts (<see cref="DashboardRules.MaxCharts"/>).
    /// </exception>
    public Dashboard WithChart(DashboardChart chart)
    {
        ArgumentNullException.ThrowIfNull(chart);
        if (IsFull)
        {
            throw new InvalidOperationException(
                $"The dashboard {Name} already holds {DashboardRules.MaxCharts} charts — take one away first.");
        }

        // IsFull is checked first, so a full dashboard gives InvalidOperationException. A chart
        // whose id is already held gets through to the Charts init, which throws
        // ArgumentException.
        return this with { Charts = [.. Charts, chart] };
    }

    /// <summary>
    /// A dashboard that holds this chart in the place of the one of its
    /// identity — keeping the place it drew at.
    /// </summary>
    /// <exception cref="KeyNotFoundException">When it pictures no chart with the identity.</exception>
    public Dashboard WithChartEdited(DashboardChart chart)
    {
        ArgumentNullException.ThrowIfNull(chart);
        // Throws KeyNotFoundException before any new dashboard is built. The chart lands at the
        // index of the one sharing its id.
        var index = IndexOf(chart.Id);
        return this with
        {
            Charts =
            [
                .. Charts.Take(index),
                chart,
                .. Charts.Skip(index + 1)
            ]
        };
    }

    /// <summary>
    /// A dashboard that pictures no chart of an identity.
    /// </summary>
    /// <exception cref="KeyNotFoundException">When it pictures no chart with the identity.</exception>
    public Dashboard WithoutChart(Guid id)
    {
        // Called only for its throw. Without it, removing an absent id would quietly return an
        // equal copy.
        IndexOf(id);
        return this with { Charts = [.. Charts.Where(chart => chart.Id != id)] };
    }

    /// <summary>
    /// A dashboard that draws the chart of an identity one place up or down.
    /// Nothing where it already draws first, or last, up to where it draws
    /// down.
    /// </summary>
    /// <exception cref="KeyNotFoundException">When it pictures no chart with the identity.</exception>
    public Dashboard WithChartMoved(Guid id, bool down)
    {
        var index = IndexOf(id);
        var target = down ? index + 1 : index - 1;
        // Moving the first chart up (target -1) or the last down (target Count) returns this same
        // instance unchanged.
        if (target < 0 || target >= Charts.Count)
        {
            return this;
        }

        // A copy is swapped, so the list this dashboard holds is left as it was.
        var charts = Charts.ToList();
        (charts[index], charts[target]) = (charts[target], charts[index]);
        // The count and ids are unchanged by a swap, so the Charts init checks pass again.
        return this with { Charts = charts };
    }

    /// <summary>
    /// The index, in the order the charts are drawn, of the chart of an id.
    /// </summary>
    /// <exception cref="KeyNotFoundException">When it pictures no chart with the identity.</exception>
    private int IndexOf(Guid id)
    {
        for (var index = 0; index < Charts.Count; index++)
        {
            if (Charts[index].Id == id)
            {
                return index;
            }
        }
        throw new KeyNotFoundException($"The dashboard {Name} holds no chart {id}.");
    }
}

/// <summary>
/// A chart of a dashboard: its PromQL <see cref="Query"/> and the way of its
/// values. The query is the series to draw — however many its result holds,
/// up to <see cref="DashboardRules.MaxSeries"/>; that cap is also the
/// instant's, so the instant's result is never cut short.
/// </summary>
public sealed record DashboardChart
{
    private readonly string _title;
    private readonly string _query;
    private readonly string _legend = string.Empty;

    /// <summary>Its identity — an id drawn ever since the first one written.</summary>
    public required Guid Id { get; init; }

    /// <summary>Its title — what the user asks it by.</summary>
    /// <exception cref="ArgumentException">On a title <see cref="DashboardRules.TitleRefusal"/> refuses.</exception>
    public required string Title
    {
        get => _title;
        init
        {
            if (DashboardRules.TitleRefusal(value) is { } refusal)
            {
                throw new ArgumentException($"The title of a chart is refused: {refusal}.", nameof(Title));
            }

            // Stored trimmed, which matches the length TitleRefusal measured.
            _title = value.Trim();
        }
    }

    /// <summary>
    /// Its PromQL query — evaluated against the host of the dashboard.
    /// Empty is not held at all (<see cref="DashboardRefusal.QueryRequired"/>).
    /// </summary>
    /// <exception cref="ArgumentException">On a query <see cref="DashboardRules.QueryRefusal"/> refuses.</exception>
    public required string Query
    {
        get => _query;
        init
        {
            if (DashboardRules.QueryRefusal(value) is { } refusal)
            {
                throw new ArgumentException($"The PromQL of a chart is refused: {refusal}.", nameof(Query));
            }

            // Stored trimmed, which matches the length QueryRefusal measured.
            _query = value.Trim();
        }
    }

    /// <summary>The way of its values.</summary>
    public required DashboardChartFormat Format { get; init; }

    /// <summary>
    /// Its legend — a template over the labels of a series, with its
    /// every <c>{{name}}</c> held to the value the query returned: empty means
    /// the chart labels its series by the query ("as a graph's legend").
    /// A malformed template shows up in time — as the chart already holds a
    /// value for it, or for a series to come; until then the legend is
    /// query-based too.
    /// </summary>
    public string Legend
    {
        get => _legend;
        // A null legend becomes empty, which means the series are labelled by the query.
        init => _legend = value?.Trim() ?? string.Empty;
    }
}
