using System.Collections.Generic;

namespace ZenvoMex.Contracts.Dashboards;

/// <summary>
///   <para>
///     What you may ask a view for when you name a <see cref="DashboardView"/> — its
///     identity, the name you type, and the charts its definition prescribes.
///   </para>
/// </summary>
/// <param name="Id">The dashboard's identifier, stable for as long as the view is open.</param>
/// <param name="Name">The name the dashboard is shown under.</param>
/// <param name="Charts">The charts the definition prescribes, in their defined order.</param>
public sealed record DashboardView
{
    /// <summary>
    ///   <para>Creates a dashboard view with no charts.</para>
    /// </summary>
    public DashboardView()
    {
        // The default keeps Charts non-null when an initializer sets only the required Id and
        // Name. An initializer that names Charts replaces it.
        Charts = [];
    }

    /// <summary>Gets the dashboard's identifier, stable for as long as the view is open.</summary>
    public required System.Guid Id {
        get;
        init;
    }

    /// <summary>Gets the name the dashboard is shown under.</summary>
    public required string Name {
        get;
        init;
    }

    /// <summary>Gets the charts the definition prescribes, in their defined order.</summary>
    public IReadOnlyList<DashboardChartView> Charts {
        // Record equality compares this list by reference, so two views that list the same charts
        // in separate lists are not equal.
        get;
        init;
    }
}

/// <summary>
///   <para>What you are shown for one chart: its title, its query, and how its value is formatted.</para>
/// </summary>
/// <param name="Id">The chart's identifier within its dashboard.</param>
/// <param name="Title">The title to draw for the chart.</param>
/// <param name="Query">The PromQL text the chart runs for its one cluster.</param>
/// <param name="Format">The unit the chart's value is shown in.</param>
/// <param name="Legend">The legend template for a query fanning out, else empty.</param>
public sealed record DashboardChartView
{
    /// <summary>
    ///   <para>Creates a chart view with an empty legend.</para>
    /// </summary>
    public DashboardChartView()
    {
        // Empty marks a query that does not fan out, so leaving Legend out of an initializer means
        // no legend template.
        Legend = string.Empty;
    }

    /// <summary>Gets the chart's identifier within its dashboard.</summary>
    public required System.Guid Id {
        get;
        init;
    }

    /// <summary>Gets the title to draw for the chart.</summary>
    public required string Title {
        get;
        init;
    }

    /// <summary>Gets the PromQL text the chart runs for its one cluster.</summary>
    public required string Query {
        get;
        init;
    }

    /// <summary>Gets the unit the chart's value is shown in.</summary>
    public required DashboardChartFormatKind Format {
        get;
        init;
    }

    /// <summary>Gets the legend template for a query fanning out, or empty when it does not.</summary>
    public string Legend {
        get;
        init;
    }
}

/// <summary>
///   <para>What you are shown for one chart: its series, and how reading it went.</para>
/// </summary>
/// <param name="Series">
///   The query's series, in the order Prometheus returned them; empty when nothing could be drawn.
/// </param>
/// <param name="LeftOut">How many were left out of the chart.</param>
/// <param name="Cut">Whether there were more clusters than queries were made for.</param>
/// <param name="Error">The failure to tell, or empty when the query was answered.</param>
/// <param name="Unanswered">Whether a dashboard taken from another computer names no cluster.</param>
/// <param name="NoPrometheus">Whether the cluster's communication account had no Prometheus.</param>
public sealed record DashboardChartReadView
{
    /// <summary>
    ///   <para>Creates a read view with no series.</para>
    /// </summary>
    public DashboardChartReadView()
    {
        // Series starts empty, so a failed or unanswered read can be built by setting only Error
        // or the flags. Drawing code can then iterate it without a null check. Error starts empty,
        // which is what an answered query carries.
        Series = [];
        Error = string.Empty;
    }

    /// <summary>
    ///   <para>
    ///     Gets the query's series, in the order Prometheus returned them; empty when nothing could
    ///     be drawn.
    ///   </para>
    /// </summary>
    public IReadOnlyList<DashboardSeriesView> Series {
        get;
        init;
    }

    /// <summary>Gets how many were left out of the chart.</summary>
    public int LeftOut {
        // When left unset this is zero, which means nothing was left out.
        get;
        init;
    }

    /// <summary>Gets whether there were more clusters than queries were made for.</summary>
    public bool Cut {
        get;
        init;
    }

    /// <summary>Gets the failure to tell, or empty when the query was answered.</summary>
    public string Error {
        get;
        init;
    }

    /// <summary>Gets whether a dashboard taken from another computer names no cluster.</summary>
    public bool Unanswered {
        get;
        init;
    }

    /// <summary>Gets whether the cluster's communication account had no Prometheus.</summary>
    public bool NoPrometheus {
        get;
        init;
    }
}

/// <summary>
///   <para>What you are shown for one series: what it is called, and its points.</para>
/// </summary>
/// <param name="Key">The full set of labels identifying it, braces included.</param>
/// <param name="Name">What to call it in the chart's legend.</param>
/// <param name="Points">
///   The points in time order; empty when Prometheus gave none. For a single value it is one point,
///   at the instant asked for.
/// </param>
public sealed record DashboardSeriesView
{
    /// <summary>
    ///   <para>Creates a series view with no points.</para>
    /// </summary>
    public DashboardSeriesView()
    {
        // Points starts empty, matching the case where Prometheus gave no points. Like the other
        // lists here, it takes part in record equality by reference, not by content.
        Points = [];
    }

    /// <summary>Gets the full set of labels identifying it, braces included.</summary>
    public required string Key {
        get;
        init;
    }

    /// <summary>Gets what to call it in the chart's legend.</summary>
    public required string Name {
        get;
        init;
    }

    /// <summary>
    ///   <para>
    ///     Gets the points in time order; empty when Prometheus gave none. For a single value it is
    ///     one point, at the instant asked for.
    ///   </para>
    /// </summary>
    public IReadOnlyList<DashboardPointView> Points {
        get;
        init;
    }
}

/// <summary>
///   <para>What you are shown for one point: the instant it fell at, and its value.</para>
/// </summary>
/// <param name="At">The instant, in UTC — read with its own <see cref="System.DateTimeOffset.ToLocalTime"/>.</param>
/// <param name="Value">The sample's numeric value.</param>
public sealed record DashboardPointView
{
    /// <summary>Gets the instant, in UTC — read with its own <see cref="System.DateTimeOffset.ToLocalTime"/>.</summary>
    public required System.DateTimeOffset At {
        // DateTimeOffset equality compares the UTC instant. A point converted with ToLocalTime
        // still equals the original, because only the offset shown changes.
        get;
        init;
    }

    /// <summary>Gets the sample's numeric value.</summary>
    public required double Value {
        get;
        init;
    }
}
