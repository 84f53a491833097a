using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Application.Dashboards;

/// <summary>
/// Reads a chart's source over the window it is read for; the series come
/// named and sorted, so the chart draws them alike every time it is shown, and
/// only the first of them are shown if they are many.
/// </summary>
/// <param name="sources">Which endpoints the histories are sampled from.</param>
/// <param name="prometheus">The reads of Prometheus.</param>
/// <param name="time">What time it is, now.</param>
internal sealed class QueryDashboardChartHandler(UsageHistorySources sources,
        IPrometheusQueries prometheus,
        TimeProvider time)
    : IQueryHandler<QueryDashboardChart, DashboardChartReadView>
{
    /// <summary>
    /// Only this many series go to the chart; the rest are counted in LeftOut. With 27 series, 20
    /// are shown and LeftOut is 7.
    /// </summary>
    private const int SeriesShown = DashboardChecks.MaxSeries;

    /// <summary>Reads the chart, the reachability of the source apart from the points.</summary>
    public async Task<DashboardChartReadView> HandleAsync(
        QueryDashboardChart query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // A context without a metrics source answers NoPrometheus before any query runs.
        PrometheusEndpoint? endpoint = await sources.EndpointOfAsync(query.Context,
                cancellationToken);
        if (endpoint is null)
        {
            return new DashboardChartReadView { NoPrometheus = true };
        }

        var window = WindowOf(query.Window);
        var resolution = UsageWindows.ResolutionOf(window);
        // The end is aligned to the start of the current step, so reads within one step ask the
        // same range.
        DateTimeOffset until = UsageHistory.StartOf(time.GetUtcNow(), resolution);
        // Start is one step after until minus the span, so the range holds span divided by step
        // points. For example, a one-hour span at one-minute steps gives 60 points, not 61.
        PrometheusRangeRead read = await prometheus.RangeAsync(query.Context, endpoint,
                new PrometheusRangeAsk
                {
                    Query = query.Query,
                    Start = until - UsageWindows.SpanOf(window) + resolution,
                    End = until,
                    Step = resolution,
                },
                cancellationToken);
        // An unanswered read and an answer that carries an error are reported apart, and neither
        // yields series.
        if (!read.Answered)
        {
            return new DashboardChartReadView { Unanswered = true };
        }

        if (read.Error is { } error)
        {
            return new DashboardChartReadView { Error = error };
        }

        // Series are sorted by name and then by key, both ordinal, so equal names keep a fixed
        // order and the first twenty are the same on every refresh.
        var all = read.Series.Select(each => ViewOf(each, query))
            .OrderBy(each => each.Name, StringComparer.Ordinal)
            .ThenBy(each => each.Key, StringComparer.Ordinal)
            .ToList();

        return new DashboardChartReadView
        {
            Series = [.. all.Take(SeriesShown)],
            LeftOut = Math.Max(0, all.Count - SeriesShown),
            Cut = read.Cut,
        };
    }

    /// <summary>The series as the surface charts them.</summary>
    private static DashboardSeriesView ViewOf(PrometheusSeriesRead series, QueryDashboardChart query)
    {
        string key = KeyOf(series.Labels);
        string legend = query.Legend.Trim();
        // The legend label names the series only when that label is present and not empty.
        // Otherwise a series without labels takes the trimmed expression, and any other series
        // takes its full key.
        string name = legend.Length > 0 && series.Labels.TryGetValue(legend, out string? value) && value.Length > 0
            ? value
            : series.Labels.Count == 0
                ? query.Query.Trim()
                : key;

        return new DashboardSeriesView
        {
            Key = key,
            Name = name,
            Points = [.. series.Samples.Select(sample => new DashboardPointView
            {
                At = sample.At,
                Value = sample.Value,
            })],
        };
    }

    /// <summary>
    /// A series keyed by its metric and labels together, so two series of the same
    /// metric stay apart and a series keeps its key across refreshes.
    /// </summary>
    private static string KeyOf(IReadOnlyDictionary<string, string> labels)
    {
        var key = new System.Text.StringBuilder();
        if (labels.TryGetValue("__name__", out string? metric))
        {
            key.Append(metric);
        }

        // Labels are ordered by key so the key does not depend on dictionary order.
        List<KeyValuePair<string, string>> rest = [.. labels
            .Where(label => label.Key != "__name__")
            .OrderBy(label => label.Key, StringComparer.Ordinal)];
        // Braces are written when there are other labels, or when there is no metric name, so an
        // empty label set gives "{}" and never an empty key.
        if (rest.Count > 0 || key.Length == 0)
        {
            key.Append('{');
            key.AppendJoin(", ", rest.Select(label =>
                    FormattableString.Invariant($"{label.Key}=\"{label.Value}\"")));
            key.Append('}');
        }

        return key.ToString();
    }

    /// <summary>
    /// Maps the contract window to the domain window one to one; any other value throws rather than
    /// falling back to a default.
    /// </summary>
    private static ZenvoMex.Domain.Metrics.UsageWindow WindowOf(
            ZenvoMex.Contracts.Metrics.UsageWindow window) =>
        window switch
        {
            ZenvoMex.Contracts.Metrics.UsageWindow.OneHour => ZenvoMex.Domain.Metrics.UsageWindow.OneHour,
            ZenvoMex.Contracts.Metrics.UsageWindow.SixHours => ZenvoMex.Domain.Metrics.UsageWindow.SixHours,
            ZenvoMex.Contracts.Metrics.UsageWindow.OneDay => ZenvoMex.Domain.Metrics.UsageWindow.OneDay,
            ZenvoMex.Contracts.Metrics.UsageWindow.SevenDays => ZenvoMex.Domain.Metrics.UsageWindow.SevenDays,
            _ => throw new ArgumentOutOfRangeException(nameof(window), window,
                "The window is none of the windows of the history."),
        };
}
