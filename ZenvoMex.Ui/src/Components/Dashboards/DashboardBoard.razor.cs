/*
 * Renders one dashboard as a board: a toolbar with a time-window switch, an optional
 * metrics-source dropdown, refresh and add-chart buttons, then an optional no-source banner and
 * either an empty hint or one keyed section per chart. The component resolves nothing itself;
 * every control only raises a parameter callback, and the parent supplies each chart's drawing
 * state in Charts, keyed by chart id. Per-chart drawing fragments are cached in _drawn and dropped
 * whenever a different Dashboard instance arrives. The JavaScript module is imported lazily the
 * first time the banner's link opens the dropdown, and it is released in DisposeAsync.
 */
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Charts;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Ui.Components.Metrics;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace ZenvoMex.Ui.Components.Dashboards;

/// <summary>
/// <para>Shows one <see cref="DashboardView"/>: a <see cref="Jalronor.Sdk.Ui.Components.Shell.Toolbar"/> over the time
/// window and refresh controls, then one section per chart in the order given.</para>
///
/// <para>The time window is one control for the whole board, not one per chart, so switching it redraws every chart on
/// the same span. Every control is a callback, because none of it is resolved here: the page loads the dashboard,
/// locates metrics and produces each chart's drawing.</para>
/// </summary>
public sealed class DashboardBoard : ComponentBase, IAsyncDisposable
{
    /// <summary>The ES module the component loads when the source chooser is opened.</summary>
    public const string Script = "./_content/ZenvoMex.Ui/Components/Dashboards/DashboardBoard.razor.js";

    internal const int TheChartHeight = 200;

    /// <summary>
    /// Unique per component instance, so two boards on one page never share an element id; the same
    /// value goes to the dropdown's Id and to the script's open call.
    /// </summary>
    private readonly string _sourceId = $"dashboard-source-{Guid.NewGuid():N}";
    /// <summary>
    /// Cache of drawing fragments per chart object, valid only for the dashboard held in _drawnOf
    /// and emptied by OnParametersSet when that changes.
    /// </summary>
    private readonly Dictionary<DashboardChartView, RenderFragment<DashboardChartDrawing>> _drawn = [];
    [Parameter, EditorRequired]
    public required DashboardView Dashboard { get; set; }
    /// <summary>
    /// Drawing state per chart id; a chart with no entry here is rendered with its header and
    /// buttons but no plot region.
    /// </summary>
    [Parameter]
    public IReadOnlyDictionary<Guid, ObservedState<DashboardChartDrawing>> Charts { get; set; } =
        new Dictionary<Guid, ObservedState<DashboardChartDrawing>>();
    /// <summary>
    /// When null, neither the source dropdown nor the no-source banner is rendered.
    /// </summary>
    [Parameter]
    public MetricsSourcesView? Sources { get; set; }
    [Parameter]
    public EventCallback<MetricsSourceView> SourceChanged { get; set; }
    [Parameter]
    public EventCallback OnSearchAgain { get; set; }
    /// <summary>
    /// Paired with WindowChanged; the board raises the callback but never assigns this itself, so
    /// the parent must pass the new value back.
    /// </summary>
    [Parameter]
    public UsageWindow Window { get; set; }
    [Parameter]
    public EventCallback<UsageWindow> WindowChanged { get; set; }
    /// <summary>
    /// Receives the board-wide key built by SeriesKeyOf, not the chart's own series key.
    /// </summary>
    [Parameter]
    public EventCallback<string> OnSeriesToggle { get; set; }
    [Parameter]
    public EventCallback OnRefresh { get; set; }
    [Parameter]
    public EventCallback OnAddChart { get; set; }
    [Parameter]
    public EventCallback<DashboardChartView> OnEditChart { get; set; }
    /// <summary>
    /// Raised with the chart and the direction; the reordering itself is left to the parent.
    /// </summary>
    [Parameter]
    public EventCallback<(DashboardChartView Chart, DashboardChartMove Move)> OnMoveChart { get; set; }
    [Parameter]
    public EventCallback<DashboardChartView> OnRemoveChart { get; set; }
    [Inject]
    private IStringLocalizer<DashboardBoard> Text { get; set; } = default!;
    [Inject]
    private IJSRuntime Scripts { get; set; } = default!;
    /// <summary>
    /// Built once in OnInitialized, so the labels keep the culture that was in effect when the
    /// component was created.
    /// </summary>
    private IReadOnlyList<SegmentedOption> _windows = [];
    /// <summary>
    /// Compared by reference, not by value, to decide whether the cached fragments still belong to
    /// the current dashboard.
    /// </summary>
    private DashboardView? _drawnOf;
    /// <summary>
    /// Null until the banner's link is first used; set back to null after disposal.
    /// </summary>
    private IJSObjectReference? _module;
    private bool NoPrometheus => HasNoPrometheus(Sources);
    /// <summary>
    /// Counts completed renders; it is incremented once per OnAfterRender call and never reset.
    /// </summary>
    internal int Renders { get; private set; }

    /// <summary>
    /// Whether no metrics source is available: none is chosen, or the automatic choice found no instance.
    /// </summary>
    public static bool HasNoPrometheus(MetricsSourcesView? sources) =>
        sources is { } s
        && (s.Chosen.Kind == MetricsSourceKind.Sampled || (s.Chosen.Kind == MetricsSourceKind.Automatic && s.Automatic is null));

    /// <summary>
    /// How a chart's values are formatted, by the kind the contract names — one mapping, here, so every place that
    /// formats a chart's values agrees.
    /// </summary>
    public static ChartValueFormat FormatOf(DashboardChartFormatKind format) => format switch
    {
        DashboardChartFormatKind.Percent => ChartValueFormat.Percentage,
        DashboardChartFormatKind.Bytes => ChartValueFormat.Bytes,
        DashboardChartFormatKind.PerSecond => ChartValueFormat.Rate,
        _ => ChartValueFormat.Number,
    };

    /// <summary>
    /// A JSDisconnectedException means the browser connection is already gone, so there is nothing
    /// left to release and the error is swallowed. Clearing the field makes a second call do
    /// nothing.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_module is not null)
        {
            try { await _module.DisposeAsync(); }
            catch (JSDisconnectedException) { }
            _module = null;
        }
    }

    /// <summary>
    /// Series keys are per chart, so two charts on one board may use the same key. Joining the chart's id keeps one key
    /// per series for the whole board.
    /// </summary>
    internal static string SeriesKeyOf(DashboardChartView chart, string key) => $"{chart.Id:N}/{key}";

    protected override void OnInitialized()
    {
        // Each option's Value is the enum member's name, so ChooseAsync can parse it back; the
        // options follow Enum.GetValues order, which is the order of the underlying numeric
        // values.
        _windows = [.. Enum.GetValues<UsageWindow>().Select(window => new SegmentedOption { Value = window.ToString(), Label = LabelOf(window) })];
    }

    protected override void OnParametersSet()
    {
        // A parent can still pass null explicitly despite the initialisers and required modifier,
        // and BuildRenderTree dereferences both Dashboard and Charts, so null is rejected here
        // before any render.
        ArgumentNullException.ThrowIfNull(Dashboard);
        ArgumentNullException.ThrowIfNull(Charts);

        // The cards are memoised, so one built for another dashboard would keep drawing its charts in this one's place.
        if (!ReferenceEquals(Dashboard, _drawnOf))
        {
            // Set before the Clear so that the next render with this same instance reuses whatever
            // fragments it builds.
            _drawnOf = Dashboard;
            _drawn.Clear();
        }
    }

    /// <summary>
    /// Runs after every render, the first one included.
    /// </summary>
    protected override void OnAfterRender(bool firstRender) => Renders++;

    /// <summary>
    /// Sequence numbers are fixed per source position rather than per item; the per-chart section
    /// inside the loop reuses the same numbers on every pass and is told apart by its key.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dashboard-board");
        builder.OpenComponent<Toolbar>(3);
        // The dashboard's name is passed as the format argument of the localized toolbar label.
        builder.AddComponentParameter(4, "Label", Text["DashboardBoard_Toolbar", Dashboard.Name].Value);
        builder.AddComponentParameter(5, "Variant", ToolbarVariant.Compact);
        builder.AddAttribute(6, "ChildContent", new RenderFragment(toolbar =>
        {
            toolbar.OpenComponent<SegmentedControl>(7);
            toolbar.AddComponentParameter(8, "Options", _windows);
            // Must produce the same string as an option's Value, which is the enum name set in
            // OnInitialized, or no option shows as selected.
            toolbar.AddComponentParameter(9, "Value", Window.ToString());
            toolbar.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, ChooseAsync));
            toolbar.AddComponentParameter(11, "Label", Text["DashboardBoard_Window"].Value);
            toolbar.CloseComponent();
            // Shown only when sources are known; OpenTheSourceAsync uses the same null check, so
            // the script is never asked to open a dropdown that was not rendered.
            if (Sources is { } sources)
            {
                toolbar.OpenComponent<MetricsSourceDropdown>(12);
                toolbar.AddComponentParameter(13, "Id", _sourceId);
                toolbar.AddComponentParameter(14, "Sources", sources);
                // Both callbacks are forwarded unchanged, so source changes go straight to the
                // parent.
                toolbar.AddComponentParameter(15, "SourceChanged", SourceChanged);
                toolbar.AddComponentParameter(16, "OnSearchAgain", OnSearchAgain);
                toolbar.CloseComponent();
            }
            toolbar.OpenComponent<ToolbarButton>(17);
            toolbar.AddComponentParameter(18, "data-action", "refresh");
            toolbar.AddComponentParameter(19, "Icon", "general/refresh");
            toolbar.AddComponentParameter(20, "Label", Text["DashboardBoard_Refresh"].Value);
            toolbar.AddComponentParameter(21, "OnClick", OnRefresh);
            toolbar.CloseComponent();
            toolbar.OpenComponent<ToolbarButton>(23);
            toolbar.AddComponentParameter(24, "data-action", "add-chart");
            toolbar.AddComponentParameter(25, "Icon", "general/add");
            toolbar.AddComponentParameter(26, "Label", Text["DashboardBoard_AddChart"].Value);
            toolbar.AddComponentParameter(27, "OnClick", OnAddChart);
            toolbar.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "dashboard-board-body");
        // True only when Sources is not null and either the chosen kind is Sampled or it is
        // Automatic with no automatic source found.
        if (NoPrometheus)
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "dashboard-board-banner");
            builder.AddAttribute(34, "data-message", "DashboardBoard_NoPrometheus");
            builder.OpenComponent<Banner>(36);
            builder.AddComponentParameter(37, "Kind", default(BannerKind));
            builder.AddComponentParameter(38, "Inline", true);
            builder.AddComponentParameter(39, "Text", Text["DashboardBoard_NoPrometheus"].Value);
            builder.AddAttribute(40, "Actions", new RenderFragment(actions =>
            {
                actions.OpenComponent<Link>(41);
                actions.AddComponentParameter(42, "data-action", "choose-the-source");
                actions.AddComponentParameter(43, "Label", Text["DashboardBoard_ChooseTheSource"].Value);
                // Opens the dropdown rendered in the toolbar above by way of the script module.
                actions.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create(this, OpenTheSourceAsync));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        // An empty chart list shows a hint in place of the chart container; the banner above can
        // still appear alongside it.
        if (Dashboard.Charts.Count == 0)
        {
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "dashboard-board-empty");
            builder.AddAttribute(47, "data-message", "DashboardBoard_Empty");
            builder.OpenComponent<Hint>(49);
            builder.AddComponentParameter(50, "Text", Text["DashboardBoard_Empty"].Value);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "dashboard-board-charts");
            // Example: with three charts, index 0 has first true and index 2 has last true, so the
            // top chart cannot move up and the bottom one cannot move down.
            for (var index = 0; index < Dashboard.Charts.Count; index++)
            {
                // Declared inside the loop, so each iteration's button lambdas capture their own
                // chart rather than the last one.
                var chart = Dashboard.Charts[index];
                var first = index == 0;
                var last = index == Dashboard.Charts.Count - 1;
                builder.OpenElement(54, "section");
                builder.AddAttribute(55, "class", "dashboard-board-chart");
                builder.AddAttribute(56, "aria-label", chart.Title);
                builder.AddAttribute(57, "data-chart", chart.Id);
                // Keying by id lets the diff follow a section when charts are reordered, instead
                // of rebuilding or mismatching sections that share sequence numbers.
                builder.SetKey(chart.Id);
                builder.OpenElement(59, "header");
                builder.AddAttribute(60, "class", "dashboard-board-chart-header");
                builder.OpenElement(62, "h3");
                builder.AddAttribute(63, "class", "dashboard-board-chart-title");
                // The chart's query is shown as the title's tooltip.
                builder.AddAttribute(64, "title", chart.Query);
                builder.AddContent(66, chart.Title);
                builder.CloseElement();
                builder.OpenComponent<Toolbar>(68);
                builder.AddComponentParameter(69, "Label", Text["DashboardBoard_ChartToolbar", chart.Title].Value);
                builder.AddAttribute(70, "ChildContent", new RenderFragment(actions =>
                {
                    actions.OpenComponent<ToolbarButton>(71);
                    actions.AddComponentParameter(72, "data-action", "edit");
                    actions.AddComponentParameter(73, "Icon", "general/edit");
                    actions.AddComponentParameter(74, "Label", Text["DashboardBoard_Edit"].Value);
                    actions.AddComponentParameter(75, "OnClick", EventCallback.Factory.Create(this, () => OnEditChart.InvokeAsync(chart)));
                    actions.CloseComponent();
                    actions.OpenComponent<ToolbarButton>(77);
                    actions.AddComponentParameter(78, "data-action", "move-up");
                    actions.AddComponentParameter(79, "Icon", "general/moveUp");
                    actions.AddComponentParameter(80, "Label", Text["DashboardBoard_MoveUp"].Value);
                    actions.AddComponentParameter(81, "Disabled", first);
                    actions.AddComponentParameter(82, "OnClick", EventCallback.Factory.Create(this, () => MoveAsync(chart, DashboardChartMove.Up)));
                    actions.CloseComponent();
                    actions.OpenComponent<ToolbarButton>(84);
                    actions.AddComponentParameter(85, "data-action", "move-down");
                    actions.AddComponentParameter(86, "Icon", "general/moveDown");
                    actions.AddComponentParameter(87, "Label", Text["DashboardBoard_MoveDown"].Value);
                    actions.AddComponentParameter(88, "Disabled", last);
                    actions.AddComponentParameter(89, "OnClick", EventCallback.Factory.Create(this, () => MoveAsync(chart, DashboardChartMove.Down)));
                    actions.CloseComponent();
                    actions.OpenComponent<ToolbarButton>(91);
                    actions.AddComponentParameter(92, "data-action", "remove");
                    actions.AddComponentParameter(93, "Icon", "general/remove");
                    actions.AddComponentParameter(94, "Label", Text["DashboardBoard_Remove"].Value);
                    actions.AddComponentParameter(95, "OnClick", EventCallback.Factory.Create(this, () => OnRemoveChart.InvokeAsync(chart)));
                    actions.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
                // The region is rendered only when the parent has supplied state for this chart's
                // id.
                if (Charts.TryGetValue(chart.Id, out var state))
                {
                    builder.OpenComponent<ObservedRegion<DashboardChartDrawing>>(96);
                    builder.AddComponentParameter(97, "State", state);
                    builder.AddComponentParameter(98, "Delay", TimeSpan.Zero);
                    // The memoised fragment is handed over, so an unchanged chart gets back the
                    // same delegate on every render.
                    builder.AddComponentParameter(99, "ChildContent", DrawnOf(chart));
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// One fragment per chart, so a chart whose drawing is unchanged across a render is handed back the same delegate
    /// and can be skipped by the renderer.
    /// </summary>
    private RenderFragment<DashboardChartDrawing> DrawnOf(DashboardChartView chart)
    {
        // A miss builds one closure over this chart and stores it; any later call for the same
        // chart returns that stored delegate until the cache is cleared.
        if (!_drawn.TryGetValue(chart, out var drawn))
        {
            drawn = drawing => ChartOf(chart, drawing);
            _drawn[chart] = drawn;
        }
        return drawn;
    }

    /// <summary>
    /// Builds the plot for one drawing. Series keys coming from the plot are qualified with the
    /// chart id before they reach OnSeriesToggle.
    /// </summary>
    private RenderFragment ChartOf(DashboardChartView chart, DashboardChartDrawing drawing) => plot =>
    {
        plot.OpenComponent<DashboardChartPlot>(100);
        plot.AddComponentParameter(101, "Drawing", drawing);
        plot.AddComponentParameter(102, "Label", chart.Title);
        plot.AddComponentParameter(103, "OnSeriesToggle",
            EventCallback.Factory.Create<string>(this, key => OnSeriesToggle.InvokeAsync(SeriesKeyOf(chart, key))));
        plot.CloseComponent();
    };

    /// <summary>
    /// The label of a window. The control holds string values, so each option's value is the window's name and this
    /// gives its shown label.
    /// </summary>
    private string LabelOf(UsageWindow window) => window switch
    {
        UsageWindow.SixHours => Text["DashboardBoard_Window_SixHours"],
        UsageWindow.OneDay => Text["DashboardBoard_Window_OneDay"],
        UsageWindow.SevenDays => Text["DashboardBoard_Window_SevenDays"],
        _ => Text["DashboardBoard_Window_OneHour"],
    };

    /// <summary>
    /// A value that does not parse, or that names the window already in effect, raises nothing.
    /// Example: picking OneDay while Window is OneDay returns a completed task.
    /// </summary>
    private Task ChooseAsync(string value) =>
        Enum.TryParse(value, out UsageWindow window) && window != Window ? WindowChanged.InvokeAsync(window) : Task.CompletedTask;

    /// <summary>
    /// The tuple's element names match the parameter's named tuple, Chart and Move.
    /// </summary>
    private Task MoveAsync(DashboardChartView chart, DashboardChartMove move) => OnMoveChart.InvokeAsync((chart, move));

    // Opens the source dropdown through the board's script module, loaded on first use.
    private async Task OpenTheSourceAsync()
    {
        // With no sources the dropdown is not rendered, so there is nothing to open.
        if (Sources is null)
            return;
        // The module is imported only on first use; later calls reuse the stored reference.
        _module ??= await Scripts.InvokeAsync<IJSObjectReference>("import", Script);
        // Passes the instance's own element id, so only this board's dropdown opens.
        await _module.InvokeVoidAsync("open", _sourceId);
    }
}
