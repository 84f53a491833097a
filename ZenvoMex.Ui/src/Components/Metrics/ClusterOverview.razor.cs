/*
 * Renders a cluster's overview screen from one ClusterOverviewDrawing that the host supplies. The
 * screen has a toolbar, summary tiles, CPU and memory line charts, and a keyboard-driven node
 * grid. The component keeps no cluster data of its own: window, source, sort, refresh and open
 * actions go out as EventCallbacks, and the host answers with a new drawing. Redraws are gated by
 * that drawing's reference plus a local flag that selection changes set. Once a render contains
 * the grid, a JavaScript module is imported to keep the grid element and reveal rows after
 * keyboard moves, and DisposeAsync releases it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Jalronor.Sdk.Ui.Components.Charts;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Tables;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Jalronor.Sdk.Ui.Primitives.Tables;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Ui.Screens.Cluster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace ZenvoMex.Ui.Components.Metrics;

/// <summary>
/// The cluster at a glance: object counts, live capacity, usage trends from the metrics API, and the
/// nodes the cluster is made of. The usage trends read the host's metrics history, so the selected
/// screen scopes its own window. A server without that history says so, and every chart may
/// gracefully show an empty window.
/// </summary>
public sealed class ClusterOverview : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The module that OnAfterRenderAsync imports on the first render containing the node grid. It
    /// has to provide the keep, reveal and release functions this class invokes, or those calls
    /// throw from the JavaScript side.
    /// </summary>
    public const string Script = "./_content/ZenvoMex.Ui/Components/Metrics/ClusterOverview.razor.js";
    public const string TheIcon = "toolwindow/profiler";

    /// <summary>
    /// Sets the order of the header cells. Each node row writes its cells in this same order, so
    /// adding or moving a column means changing both places. The array length also sets the
    /// aria-colspan of the forbidden-message cell.
    /// </summary>
    private static readonly string[] Columns = ["name", "status", "cpu", "cpu-share", "memory", "memory-share", "pods"];

    public const string CpuUsed = "cpu-used";
    public const string CpuPeak = "cpu-peak";
    public const string MemoryUsed = "memory-used";
    public const string MemoryPeak = "memory-peak";
    public const string TheClusterSeries = "Cluster";

    internal const int TheChartHeight = 180;

    /// <summary>The attribute this component's scoped styles match.</summary>
    private const string Scope = "b-ru4hvcwasn";

    /// <summary>The rows start on the column meaning most people first look for.</summary>
    public static TableSort TheFirstSort { get; } = TableSort.By("name", ListSortDirection.Ascending);

    /// <summary>
    /// Unique per instance, since a new Guid in N format adds 32 hex digits. Row ids therefore stay
    /// distinct when two overviews share a page, and RowId appends the node name to this prefix.
    /// </summary>
    private readonly string _id = $"cluster-overview-{Guid.NewGuid():N}";

    /// <summary>
    /// The drawing that was last rendered. ShouldRender compares by reference, so a host that
    /// changes the same drawing object in place, instead of passing a new one, gets no redraw
    /// unless the selection also moved.
    /// </summary>
    private ClusterOverviewDrawing? _drawn;
    /// <summary>
    /// Set by Click, OpenAsync and PressAsync, because a selection change arrives without a new
    /// drawing and would otherwise be skipped by ShouldRender. ShouldRender clears it once it
    /// allows the render.
    /// </summary>
    private bool _moved;
    /// <summary>
    /// Captured from the grid div, which exists only in the body branch, so this stays default
    /// until that branch has rendered once.
    /// </summary>
    private ElementReference _table;
    private IJSObjectReference? _module;
    /// <summary>
    /// Holds indexes into _nodes rather than names. OnParametersSet passes both the old and the new
    /// row lists to Following whenever a new list arrives.
    /// </summary>
    private RowSelection _selection = RowSelection.None;
    /// <summary>
    /// Starts empty and keyed by node name. KeyAt and IndexOf in this class work through that key,
    /// so node names act as row identity throughout.
    /// </summary>
    private TableRows<NodeOverviewView> _nodes =
        TableRows<NodeOverviewView>.Of([], node => node.Name);
    /// <summary>
    /// Built once in OnInitialized and handed unchanged to the segmented control on every render.
    /// </summary>
    private IReadOnlyList<SegmentedOption> _windows = [];
    /// <summary>
    /// Makes sure keep is called on the grid element only once per component lifetime, on the first
    /// render that has the grid.
    /// </summary>
    private bool _kept;
    /// <summary>
    /// Set by a keyboard move. The next OnAfterRenderAsync calls reveal on the grid and clears the
    /// flag, so each move reveals once.
    /// </summary>
    private bool _reveal;
    /// <summary>
    /// Set first thing in DisposeAsync, so an OnAfterRenderAsync that runs afterwards does not
    /// import the module again after it was released.
    /// </summary>
    private bool _disposed;

    /// <summary>How many times Blazor has drawn this screen.</summary>
    internal int Renders { get; private set; } = 1;

    /// <summary>
    /// The whole state of the screen. ShouldRender redraws when this reference changes, and
    /// OnParametersSet throws if it is null.
    /// </summary>
    [Parameter, EditorRequired] public required ClusterOverviewDrawing Drawing { get; set; }

    /// <summary>Switches the source page between the live cluster's and another one's overview.</summary>
    [Parameter] public EventCallback<MetricsSourceView> SourceChanged { get; set; }

    /// <summary>Asks the source page to look again for a metrics server it did not find.</summary>
    [Parameter] public EventCallback OnSearchAgain { get; set; }

    /// <summary>
    /// Raised by ChooseAsync with the parsed window, and only when it differs from Drawing.Window.
    /// </summary>
    [Parameter] public EventCallback<UsageWindow> WindowChanged { get; set; }

    /// <summary>Raised when a legend drops or restores one series of one chart.</summary>
    [Parameter] public EventCallback<string> OnSeriesToggle { get; set; }

    /// <summary>
    /// Passed to every sortable header. Rows are never sorted here; they render in the order of
    /// Drawing.Nodes, and Drawing.Sort only marks the headers.
    /// </summary>
    [Parameter] public EventCallback<TableSort> SortChanged { get; set; }

    /// <summary>Raised by the refresh button. The host re-reads, the view stays.</summary>
    [Parameter] public EventCallback OnRefresh { get; set; }

    /// <summary>
    /// Raised by the title link of the analysis tile.
    /// </summary>
    [Parameter] public EventCallback OnOpenAnalysis { get; set; }

    /// <summary>Opens the resource slack findings behind the total.</summary>
    [Parameter] public EventCallback OnOpenRecommendations { get; set; }

    /// <summary>Opens the warnings behind the event count.</summary>
    [Parameter] public EventCallback OnOpenWarnings { get; set; }

    /// <summary>
    /// Raised by the toolbar checkbox, whose checked state always comes back from
    /// Drawing.ShowsEvents rather than from local state.
    /// </summary>
    [Parameter] public EventCallback<bool> ShowsEventsChanged { get; set; }

    /// <summary>
    /// Raised on a row double click, and on Enter when the lead index points at an existing row.
    /// </summary>
    [Parameter] public EventCallback<NodeOverviewView> OnOpenNode { get; set; }

    [Inject] private IStringLocalizer<ClusterOverview> Text { get; set; } = null!;

    /// <summary>
    /// A new UsageAmounts is built from this on each CoresOf and BytesOf call to format cores and
    /// bytes.
    /// </summary>
    [Inject] private IStringLocalizer<UsageAmounts> Amounts { get; set; } = null!;

    /// <summary>
    /// Supplies the cluster screen's own strings. Here they are used only for the forbidden-nodes
    /// message in the grid.
    /// </summary>
    [Inject] private IStringLocalizer<ClusterScreen> ScreenText { get; set; } = null!;

    /// <summary>
    /// The screen's forbidden template filled with the localized nodes kind. The grid cell uses its
    /// Name as data-message and its Value as the visible text.
    /// </summary>
    private LocalizedString NodesForbiddenText =>
        ScreenText["Cluster_Forbidden_InCluster", ScreenText["Cluster_Kind_Nodes"].Value];

    /// <summary>
    /// Turns clicks and key presses into new RowSelection values for Click and PressAsync, given
    /// the current selection and the row count.
    /// </summary>
    [Inject] private TableKeyboard TableKeys { get; set; } = null!;

    /// <summary>
    /// Used once to import the module at Script. The resulting reference lives in _module.
    /// </summary>
    [Inject] private IJSRuntime Scripts { get; set; } = null!;

    /// <summary>
    /// How far back a window reaches. The host reads a little more than this: a point before the
    /// window is what places the start of the chart at the window's edge. Public, because the host's
    /// reading and the window's axes must never answer the same window differently.
    /// </summary>
    public static TimeSpan SpanOf(UsageWindow window) => window switch
    {
        UsageWindow.SixHours => TimeSpan.FromHours(6),
        UsageWindow.OneDay => TimeSpan.FromDays(1),
        UsageWindow.SevenDays => TimeSpan.FromDays(7),
        _ => TimeSpan.FromHours(1),
    };

    /// <summary>
    /// The segmented control reports the enum name that OnInitialized set as each option's Value. A
    /// string that does not parse, or the window already shown, raises nothing. For example,
    /// picking OneDay while on OneDay makes no host call.
    /// </summary>
    private Task ChooseAsync(string value)
    {
        if (!Enum.TryParse<UsageWindow>(value, out var window) || window == Drawing.Window)
            return Task.CompletedTask;
        return WindowChanged.InvokeAsync(window);
    }

    /// <summary>
    /// Any value outside the three named cases falls to the one-hour label, in line with the
    /// one-hour default of SpanOf.
    /// </summary>
    private string LabelOf(UsageWindow window) => window switch
    {
        UsageWindow.SixHours => Text["ClusterOverview_Window_SixHours"],
        UsageWindow.OneDay => Text["ClusterOverview_Window_OneDay"],
        UsageWindow.SevenDays => Text["ClusterOverview_Window_SevenDays"],
        _ => Text["ClusterOverview_Window_OneHour"],
    };

    /// <summary>
    /// Unknown column names fall to the name label. Only the six listed keys get their own header
    /// text.
    /// </summary>
    private string LabelOf(string column) => column switch
    {
        "status" => Text["ClusterOverview_Column_Status"],
        "cpu" => Text["ClusterOverview_Column_Cpu"],
        "cpu-share" => Text["ClusterOverview_Column_CpuShare"],
        "memory" => Text["ClusterOverview_Column_Memory"],
        "memory-share" => Text["ClusterOverview_Column_MemoryShare"],
        "pods" => Text["ClusterOverview_Column_Pods"],
        _ => Text["ClusterOverview_Column_Name"],
    };

    /// <summary>
    /// Creates one option per UsageWindow value, in enum declaration order. Labels are localized
    /// here once, not on each render.
    /// </summary>
    protected override void OnInitialized() =>
        _windows = [.. Enum.GetValues<UsageWindow>().Select(window => new SegmentedOption
        {
            Value = window.ToString(),
            Label = LabelOf(window),
        })];

    protected override void OnParametersSet()
    {
        // BuildRenderTree reads Drawing without any null checks. Failing here names the missing
        // parameter instead of failing partway through rendering.
        ArgumentNullException.ThrowIfNull(Drawing);
        // A reference check. If the host passes the same row list, the selection stays as it is;
        // only a new list sends the selection through Following from the old rows to the new ones.
        if (ReferenceEquals(_nodes, Drawing.Nodes)) return;
        _selection = _selection.Following(_nodes, Drawing.Nodes);
        _nodes = Drawing.Nodes;
    }

    /// <summary>
    /// Blazor does not call ShouldRender for the first render, which is why Renders starts at 1.
    /// After that, the screen redraws only when a different drawing arrived or the local selection
    /// moved. A parent re-render that passes the same drawing is skipped.
    /// </summary>
    protected override bool ShouldRender()
    {
        if (!_moved && ReferenceEquals(Drawing, _drawn)) return false;
        _drawn = Drawing;
        _moved = false;
        // Counts approved renders, not calls to ShouldRender.
        Renders++;
        return true;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The first render bypasses ShouldRender, so _drawn is recorded here. Without this, the
        // next parameter pass with the same drawing would compare against null and redraw.
        if (firstRender) _drawn = Drawing;
        // The table element, and so _table, only exists once the overview and both charts are
        // drawn; before that there is nothing to hand to the script. After disposal no new module
        // may be imported.
        if (Drawing is not { Overview: not null, Cpu: not null, Memory: not null } || _disposed) return;

        // Imported at most once; later renders reuse the same module reference until disposal.
        _module ??= await Scripts.InvokeAsync<IJSObjectReference>("import", Script);
        if (!_kept)
        {
            _kept = true;
            await _module.InvokeVoidAsync("keep", _table);
        }
        // Runs after the render, so the row that the keyboard move selected already carries its
        // selected state in the DOM when reveal looks for it.
        if (_reveal)
        {
            _reveal = false;
            await _module.InvokeVoidAsync("reveal", _table);
        }
    }

    /// <summary>
    /// Release goes through the module, so it has to run before the module itself is disposed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _disposed = true;
        // If no import ever happened there is nothing to release. A second DisposeAsync also ends
        // here, because _module is cleared at the end.
        if (_module is null) return;
        try
        {
            await _module.InvokeVoidAsync("release", _table);
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
            // The circuit this object reference came from is already gone.
        }
        _module = null;
    }

    /// <summary>The id a node's row answers to, the one action describes.</summary>
    private string RowId(string name) => $"{_id}-{name}";

    /// <summary>
    /// The lead row's element id for aria-activedescendant. It is null when nothing is selected or
    /// the lead is past the end, for example lead 5 with 3 rows; a null value leaves the attribute
    /// off the grid.
    /// </summary>
    private string? ActiveRow => _selection.LeadIndex is { } lead && lead < _nodes.Count
        ? RowId(_nodes.KeyAt(lead)) : null;

    private void Click(string name, MouseEventArgs pointer)
    {
        // The index is looked up by name when the click fires, not captured at render time. A
        // click therefore still finds its node after the rows changed, and a name no longer listed
        // is ignored.
        var at = _nodes.IndexOf(name);
        if (at < 0) return;
        // The clicked selection is collapsed before it is stored, the same way keyboard moves are
        // in PressAsync.
        _selection = TableKeys.Clicked(_selection, at, pointer, _nodes.Count).Collapsed();
        _moved = true;
    }

    /// <summary>
    /// Selects the opened row if it is still listed, then raises OnOpenNode with the node in either
    /// case.
    /// </summary>
    private Task OpenAsync(NodeOverviewView node)
    {
        var at = _nodes.IndexOf(node.Name);
        if (at >= 0)
        {
            _selection = RowSelection.Of(at);
            _moved = true;
        }
        return OnOpenNode.InvokeAsync(node);
    }

    private Task PressAsync(KeyboardEventArgs key)
    {
        // Enter opens the lead node and never moves the selection. Any other key goes to
        // TableKeys, which returns null for a key it does not handle.
        if (key.Key == "Enter")
            return _selection.LeadIndex is { } lead && lead < _nodes.Count
                ? OnOpenNode.InvokeAsync(_nodes[lead]) : Task.CompletedTask;

        // With no rows there is nothing to move to, so TableKeys is not asked.
        if (_nodes.Count == 0) return Task.CompletedTask;
        var moved = TableKeys.Pressed(_selection, key, _nodes.Count);
        if (moved is not null)
        {
            _selection = moved.Collapsed();
            // Only keyboard moves ask the script to reveal the row; a clicked row is already on
            // screen.
            _reveal = true;
            _moved = true;
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// A health value outside the four cases draws no icon, but the status text is still shown.
    /// </summary>
    private static string? GlyphOf(ResourceHealth health) => health switch
    {
        ResourceHealth.Healthy => "status/success",
        ResourceHealth.Progressing => "status/info",
        ResourceHealth.Failing => "status/error",
        ResourceHealth.Warning => "status/warning",
        _ => null,
    };

    /// <summary>
    /// Digit grouping follows the current culture. For example, 12345 becomes 12,345 under en-US.
    /// </summary>
    private static string Number(long count) => count.ToString("N0", System.Globalization.CultureInfo.CurrentCulture);

    /// <summary>
    /// A null share gives null text, so the cell stays empty. Otherwise the rounded whole number
    /// fills the localized percent template.
    /// </summary>
    private string? PercentOf(double? share) => WholePercentOf(share) is { } whole
        ? Text["ClusterOverview_Percent", whole.ToString("N0", System.Globalization.CultureInfo.CurrentCulture)].Value
        : null;

    /// <summary>
    /// Converts a fraction to a whole percent, with halves rounded away from zero: 0.125 gives 12.5
    /// and then 13, while 0.004 gives 0. The same value feeds data-percent, so the attribute and
    /// the text agree.
    /// </summary>
    private static int? WholePercentOf(double? share) =>
        share is { } fraction ? (int)Math.Round(fraction * 100, MidpointRounding.AwayFromZero) : null;

    /// <summary>
    /// Can return null. Each caller decides what to show then: an empty cell, or the text 0 in the
    /// requested detail.
    /// </summary>
    private string? CoresOf(long millicores) => new UsageAmounts(Amounts).Cores(millicores);

    /// <summary>
    /// Four cases. Both zero gives the none text; CPU only gives cores in tenths; memory only gives
    /// the formatted bytes alone, with no template; both give the combined template. For example,
    /// 1500 millicores plus memory shows 1.5 next to the byte text.
    /// </summary>
    private string SlackOf(ClusterOverviewFindings findings)
    {
        var cores = findings.CpuSlackMillicores;
        var memory = findings.MemorySlackBytes;
        if (cores == 0 && memory == 0)
            return Text["ClusterOverview_SlackNone"];
        if (memory == 0)
            return Text["ClusterOverview_SlackCores", CoresInTenths(cores)];
        if (cores == 0)
            return BytesOf(memory)!;
        return Text["ClusterOverview_SlackOf", CoresInTenths(cores), BytesOf(memory)!];
    }

    /// <summary>
    /// Converts millicores to cores with at most one decimal, grouped by culture. Under en-US, 1500
    /// gives 1.5, 2000 gives 2 and 1240 gives 1.2.
    /// </summary>
    private static string CoresInTenths(long millicores) =>
        (millicores / 1000d).ToString("#,0.#", System.Globalization.CultureInfo.CurrentCulture);

    private string? BytesOf(long bytes) => new UsageAmounts(Amounts).Bytes(bytes);

    /// <summary>
    /// The sequence numbers are hand-kept constants, and each must stay fixed for its source
    /// position across renders because Blazor diffs by them. Each nested RenderFragment writes to
    /// its own builder, so its numbers need only be consistent within that fragment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cluster-overview");
        builder.AddAttribute(2, Scope);

        // The toolbar renders on every path, including while loading, so the window, refresh and
        // events controls are usable before data arrives.
        builder.OpenComponent<Toolbar>(3);
        builder.AddComponentParameter(4, "Label", Text["ClusterOverview_Toolbar"].Value);
        builder.AddComponentParameter(5, "Variant", ToolbarVariant.Compact);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<SegmentedControl>(7);
            toolbar.AddComponentParameter(8, "Options", _windows);
            // The value is the window's enum name, the same string ChooseAsync parses back.
            toolbar.AddComponentParameter(9, "Value", Drawing.Window.ToString());
            toolbar.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, ChooseAsync));
            toolbar.AddComponentParameter(11, "Label", Text["ClusterOverview_Window"].Value);
            toolbar.CloseComponent();

            // The source dropdown appears only when the drawing carries a source list.
            if (Drawing.Sources is { } sources)
            {
                toolbar.OpenComponent<MetricsSourceDropdown>(12);
                toolbar.AddComponentParameter(13, "Sources", sources);
                toolbar.AddComponentParameter(14, "SourceChanged", EventCallback.Factory.Create(this, SourceChanged));
                toolbar.AddComponentParameter(15, "OnSearchAgain", EventCallback.Factory.Create(this, OnSearchAgain));
                toolbar.CloseComponent();
            }

            toolbar.OpenComponent<ToolbarButton>(16);
            toolbar.AddComponentParameter(17, "data-action", "refresh");
            toolbar.AddComponentParameter(18, "Icon", "general/refresh");
            toolbar.AddComponentParameter(19, "Label", Text["ClusterOverview_Refresh"].Value);
            toolbar.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create(this, OnRefresh));
            toolbar.CloseComponent();

            toolbar.OpenComponent<Checkbox>(22);
            toolbar.AddComponentParameter(23, "Label", Text["ClusterOverview_ShowEvents"].Value);
            toolbar.AddComponentParameter(24, "Checked", Drawing.ShowsEvents);
            toolbar.AddComponentParameter(25, "CheckedChanged", EventCallback.Factory.Create(this, ShowsEventsChanged));
            toolbar.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "cluster-overview-scope");
        builder.AddAttribute(29, Scope);
        builder.OpenComponent<Hint>(30);
        builder.AddComponentParameter(31, "data-message", "ClusterOverview_WholeCluster");
        builder.AddComponentParameter(32, "Text", Text["ClusterOverview_WholeCluster"].Value);
        builder.CloseComponent();
        builder.CloseElement();

        // The body needs all three of the overview, the CPU chart and the memory chart; missing
        // any one shows a single busy loader instead. OnAfterRenderAsync checks the same three,
        // because only the body contains the grid it hands to the script.
        if (Drawing is not { Overview: { } overview, Cpu: { } cpuChart, Memory: { } memoryChart })
        {
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "cluster-overview-loading");
            builder.AddAttribute(35, "aria-busy", "true");
            builder.AddAttribute(36, Scope);
            builder.OpenComponent<Loader>(37);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "cluster-overview-body");
            builder.AddAttribute(40, Scope);

            // A refusal appears as a warning above the tiles, and the tiles still render below it.
            if (overview.Refusal is { } refusal)
            {
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "cluster-overview-refusal");
                builder.AddAttribute(43, Scope);
                builder.OpenComponent<Hint>(44);
                builder.AddComponentParameter(45, "Status", HintStatus.Warning);
                builder.AddComponentParameter(46, "Text", refusal.Message);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenComponent<DialogGroup>(47);
            builder.AddComponentParameter(48, "Title", Text["ClusterOverview_Summary"].Value);
            builder.AddComponentParameter(49, "ChildContent", (RenderFragment)(summary =>
            {
                summary.OpenElement(50, "div");
                summary.AddAttribute(51, "class", "cluster-overview-summary");
                summary.AddAttribute(52, Scope);

                summary.OpenElement(53, "section");
                summary.AddAttribute(54, "class", "cluster-overview-tile cluster-overview-nodes");
                summary.AddAttribute(55, "aria-label", Text["ClusterOverview_Nodes"].Value);
                summary.AddAttribute(56, Scope);
                summary.OpenElement(57, "span");
                summary.AddAttribute(58, "class", "cluster-overview-tile-title");
                summary.AddAttribute(59, Scope);
                summary.AddContent(60, Text["ClusterOverview_Nodes"].Value);
                summary.CloseElement();
                // Without permission to list nodes, the tile shows a message instead of the ready
                // and total counts.
                if (overview.NodesForbidden)
                {
                    summary.OpenElement(61, "span");
                    summary.AddAttribute(62, "class", "cluster-overview-tile-value");
                    summary.AddAttribute(63, "data-message", "ClusterOverview_Nodes_Forbidden");
                    summary.AddAttribute(64, Scope);
                    summary.AddContent(65, Text["ClusterOverview_Nodes_Forbidden"].Value);
                    summary.CloseElement();
                }
                else
                {
                    summary.OpenElement(66, "span");
                    summary.AddAttribute(67, "class", "cluster-overview-tile-value");
                    summary.AddAttribute(68, "data-ready", overview.Nodes.Ready);
                    summary.AddAttribute(69, "data-total", overview.Nodes.Total);
                    summary.AddAttribute(70, Scope);
                    // The warning icon appears only when some nodes are not ready, and its label
                    // carries that count.
                    if (overview.Nodes.NotReady > 0)
                    {
                        summary.OpenComponent<Icon>(71);
                        summary.AddComponentParameter(72, "Name", "status/warning");
                        summary.AddComponentParameter(73, "Label", Text["ClusterOverview_NotReady", overview.Nodes.NotReady].Value);
                        summary.CloseComponent();
                    }
                    summary.AddContent(74, Text["ClusterOverview_NodesReady", overview.Nodes.Ready, overview.Nodes.Total].Value);
                    summary.CloseElement();
                }
                // The cordoned count is shown only when nodes are visible and at least one is
                // unschedulable.
                if (!overview.NodesForbidden && overview.Nodes.Unschedulable > 0)
                {
                    summary.OpenElement(75, "span");
                    summary.AddAttribute(76, "class", "cluster-overview-tile-detail");
                    summary.AddAttribute(77, Scope);
                    summary.AddContent(78, Text["ClusterOverview_Cordoned", overview.Nodes.Unschedulable].Value);
                    summary.CloseElement();
                }
                summary.CloseElement();

                summary.OpenElement(80, "section");
                summary.AddAttribute(81, "class", "cluster-overview-tile cluster-overview-pods");
                summary.AddAttribute(82, "aria-label", Text["ClusterOverview_Pods"].Value);
                summary.AddAttribute(83, Scope);
                summary.OpenElement(84, "span");
                summary.AddAttribute(85, "class", "cluster-overview-tile-title");
                summary.AddAttribute(86, Scope);
                summary.AddContent(87, Text["ClusterOverview_Pods"].Value);
                summary.CloseElement();
                summary.OpenElement(89, "dl");
                summary.AddAttribute(90, "class", "cluster-overview-figures");
                summary.AddAttribute(91, Scope);

                summary.OpenElement(92, "div");
                summary.AddAttribute(93, Scope);
                summary.OpenElement(94, "dt");
                summary.AddAttribute(95, Scope);
                summary.AddContent(96, Text["ClusterOverview_Running"].Value);
                summary.CloseElement();
                summary.OpenElement(97, "dd");
                summary.AddAttribute(98, "class", "cluster-overview-running");
                summary.AddAttribute(99, "data-count", overview.Pods.Running);
                summary.AddAttribute(100, Scope);
                summary.AddContent(101, Number(overview.Pods.Running));
                summary.CloseElement();
                summary.CloseElement();

                summary.OpenElement(103, "div");
                summary.AddAttribute(104, Scope);
                summary.OpenElement(105, "dt");
                summary.AddAttribute(106, Scope);
                summary.AddContent(107, Text["ClusterOverview_Pending"].Value);
                summary.CloseElement();
                summary.OpenElement(108, "dd");
                summary.AddAttribute(109, "class", "cluster-overview-pending");
                summary.AddAttribute(110, "data-count", overview.Pods.Pending);
                summary.AddAttribute(111, Scope);
                summary.AddContent(112, Number(overview.Pods.Pending));
                summary.CloseElement();
                summary.CloseElement();

                summary.OpenElement(114, "div");
                summary.AddAttribute(115, Scope);
                summary.OpenElement(116, "dt");
                summary.AddAttribute(117, Scope);
                summary.AddContent(118, Text["ClusterOverview_Failed"].Value);
                summary.CloseElement();
                summary.OpenElement(119, "dd");
                summary.AddAttribute(120, "class", "cluster-overview-failed");
                summary.AddAttribute(121, "data-count", overview.Pods.Failed);
                summary.AddAttribute(122, Scope);
                summary.AddContent(123, Number(overview.Pods.Failed));
                summary.CloseElement();
                summary.CloseElement();

                summary.CloseElement();
                summary.CloseElement();

                // Both capacity tiles share Capacity. The formatter passed in decides whether
                // figures read as cores or bytes, and the name picks both the CSS class and the
                // data attribute.
                summary.AddContent(125, Capacity("cpu", Text["ClusterOverview_Cpu"], overview.Cpu, overview.NodesForbidden, CoresOf));
                summary.AddContent(127, Capacity("memory", Text["ClusterOverview_Memory"], overview.Memory, overview.NodesForbidden, BytesOf));

                summary.OpenElement(129, "section");
                summary.AddAttribute(130, "class", "cluster-overview-tile cluster-overview-restarts");
                summary.AddAttribute(131, "aria-label", Text["ClusterOverview_Restarts"].Value);
                summary.AddAttribute(132, Scope);
                summary.OpenElement(133, "span");
                summary.AddAttribute(134, "class", "cluster-overview-tile-title");
                summary.AddAttribute(135, Scope);
                summary.AddContent(136, Text["ClusterOverview_Restarts"].Value);
                summary.CloseElement();
                summary.OpenElement(138, "span");
                summary.AddAttribute(139, "class", "cluster-overview-tile-value");
                summary.AddAttribute(140, Scope);
                summary.AddContent(141, Number(overview.Pods.Restarts));
                summary.CloseElement();
                summary.CloseElement();

                summary.OpenElement(143, "section");
                summary.AddAttribute(144, "class", "cluster-overview-tile cluster-overview-analysis");
                summary.AddAttribute(145, "aria-label", Text["ClusterOverview_Analysis"].Value);
                summary.AddAttribute(146, Scope);
                summary.OpenElement(147, "span");
                summary.AddAttribute(148, "class", "cluster-overview-tile-title");
                summary.AddAttribute(149, Scope);
                summary.OpenComponent<Link>(150);
                summary.AddComponentParameter(151, "Label", Text["ClusterOverview_Analysis"].Value);
                summary.AddComponentParameter(152, "OnClick", EventCallback.Factory.Create(this, OnOpenAnalysis));
                summary.CloseComponent();
                summary.CloseElement();
                // Findings being null renders a loader in this tile. The slack tile below checks
                // the same property, so both tiles load and fill together.
                if (Drawing.Findings is { } findings)
                {
                    summary.OpenElement(153, "span");
                    summary.AddAttribute(154, "class", "cluster-overview-tile-value");
                    summary.AddAttribute(155, Scope);

                    summary.OpenElement(156, "span");
                    summary.AddAttribute(157, "class", "cluster-overview-errors");
                    summary.AddAttribute(158, "data-count", findings.Errors);
                    summary.AddAttribute(159, Scope);
                    summary.OpenComponent<Icon>(160);
                    summary.AddComponentParameter(161, "Name", "status/error");
                    summary.AddComponentParameter(162, "Label", Text["ClusterOverview_Errors"].Value);
                    summary.CloseComponent();
                    summary.AddContent(163, Number(findings.Errors));
                    summary.CloseElement();

                    summary.OpenElement(165, "span");
                    summary.AddAttribute(166, "class", "cluster-overview-warnings");
                    summary.AddAttribute(167, "data-count", findings.Warnings);
                    summary.AddAttribute(168, Scope);
                    summary.OpenComponent<Icon>(169);
                    summary.AddComponentParameter(170, "Name", "status/warning");
                    summary.AddComponentParameter(171, "Label", Text["ClusterOverview_Warnings"].Value);
                    summary.CloseComponent();
                    summary.AddContent(172, Number(findings.Warnings));
                    summary.CloseElement();

                    summary.OpenElement(174, "span");
                    summary.AddAttribute(175, "class", "cluster-overview-information");
                    summary.AddAttribute(176, "data-count", findings.Information);
                    summary.AddAttribute(177, Scope);
                    summary.OpenComponent<Icon>(178);
                    summary.AddComponentParameter(179, "Name", "status/info");
                    summary.AddComponentParameter(180, "Label", Text["ClusterOverview_Information"].Value);
                    summary.CloseComponent();
                    summary.AddContent(181, Number(findings.Information));
                    summary.CloseElement();

                    summary.CloseElement();
                }
                else
                {
                    summary.OpenElement(182, "span");
                    summary.AddAttribute(183, "class", "cluster-overview-tile-value");
                    summary.AddAttribute(184, Scope);
                    summary.OpenComponent<Loader>(185);
                    summary.CloseComponent();
                    summary.CloseElement();
                }
                summary.CloseElement();

                summary.OpenElement(187, "section");
                summary.AddAttribute(188, "class", "cluster-overview-tile cluster-overview-recent-warnings");
                summary.AddAttribute(189, "aria-label", Text["ClusterOverview_RecentWarnings"].Value);
                summary.AddAttribute(190, Scope);
                summary.OpenElement(191, "span");
                summary.AddAttribute(192, "class", "cluster-overview-tile-title");
                summary.AddAttribute(193, Scope);
                summary.OpenComponent<Link>(194);
                summary.AddComponentParameter(195, "Label", Text["ClusterOverview_RecentWarnings"].Value);
                summary.AddComponentParameter(196, "OnClick", EventCallback.Factory.Create(this, OnOpenWarnings));
                summary.CloseComponent();
                summary.CloseElement();
                // Null shows a loader, while zero is a real count and shows 0.
                if (Drawing.RecentWarnings is { } recent)
                {
                    summary.OpenElement(197, "span");
                    summary.AddAttribute(198, "class", "cluster-overview-tile-value");
                    summary.AddAttribute(199, "data-count", recent);
                    summary.AddAttribute(200, Scope);
                    summary.AddContent(201, Number(recent));
                    summary.CloseElement();
                }
                else
                {
                    summary.OpenElement(202, "span");
                    summary.AddAttribute(203, "class", "cluster-overview-tile-value");
                    summary.AddAttribute(204, Scope);
                    summary.OpenComponent<Loader>(205);
                    summary.CloseComponent();
                    summary.CloseElement();
                }
                summary.CloseElement();

                summary.OpenElement(207, "section");
                summary.AddAttribute(208, "class", "cluster-overview-tile cluster-overview-slack");
                summary.AddAttribute(209, "aria-label", Text["ClusterOverview_Slack"].Value);
                summary.AddAttribute(210, Scope);
                summary.OpenElement(211, "span");
                summary.AddAttribute(212, "class", "cluster-overview-tile-title");
                summary.AddAttribute(213, Scope);
                summary.OpenComponent<Link>(214);
                summary.AddComponentParameter(215, "Label", Text["ClusterOverview_Slack"].Value);
                summary.AddComponentParameter(216, "OnClick", EventCallback.Factory.Create(this, OnOpenRecommendations));
                summary.CloseComponent();
                summary.CloseElement();
                if (Drawing.Findings is { } slack)
                {
                    summary.OpenElement(217, "span");
                    summary.AddAttribute(218, "class", "cluster-overview-tile-value");
                    // The raw slack values sit next to the formatted text, which SlackOf rounds to
                    // tenths of a core.
                    summary.AddAttribute(219, "data-millicores", slack.CpuSlackMillicores);
                    summary.AddAttribute(220, "data-bytes", slack.MemorySlackBytes);
                    summary.AddAttribute(221, Scope);
                    summary.AddContent(222, SlackOf(slack));
                    summary.CloseElement();
                }
                else
                {
                    summary.OpenElement(223, "span");
                    summary.AddAttribute(224, "class", "cluster-overview-tile-value");
                    summary.AddAttribute(225, Scope);
                    summary.OpenComponent<Loader>(226);
                    summary.CloseComponent();
                    summary.CloseElement();
                }
                summary.CloseElement();

                summary.CloseElement();

                // Only the metrics-server-missing case adds a hint; other availability values add
                // nothing here.
                if (overview.Availability == UsageAvailabilityKind.MetricsServerMissing)
                {
                    summary.OpenElement(227, "div");
                    summary.AddAttribute(228, "class", "cluster-overview-usage");
                    summary.AddAttribute(229, Scope);
                    summary.OpenComponent<Hint>(230);
                    summary.AddComponentParameter(231, "data-message", "ClusterOverview_MetricsServerMissing");
                    summary.AddComponentParameter(232, "Text", Text["ClusterOverview_MetricsServerMissing"].Value);
                    summary.CloseComponent();
                    summary.CloseElement();
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<DialogGroup>(234);
            builder.AddComponentParameter(235, "Title", Text["ClusterOverview_CpuChart"].Value);
            builder.AddComponentParameter(236, "ChildContent", (RenderFragment)(chart =>
            {
                chart.OpenComponent<LineChart>(237);
                chart.AddComponentParameter(238, "Drawing", cpuChart);
                chart.AddComponentParameter(239, "Label", Text["ClusterOverview_CpuChart"].Value);
                // Both charts forward legend toggles through the one OnSeriesToggle callback.
                chart.AddComponentParameter(240, "OnSeriesToggle", EventCallback.Factory.Create(this, OnSeriesToggle));
                chart.AddComponentParameter(241, "Empty", (RenderFragment)(empty =>
                {
                    empty.OpenComponent<Hint>(242);
                    empty.AddComponentParameter(243, "data-message", "ClusterOverview_HistoryStarts");
                    empty.AddComponentParameter(244, "Text", Text["ClusterOverview_HistoryStarts"].Value);
                    empty.CloseComponent();
                }));
                chart.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<DialogGroup>(246);
            builder.AddComponentParameter(247, "Title", Text["ClusterOverview_MemoryChart"].Value);
            builder.AddComponentParameter(248, "ChildContent", (RenderFragment)(chart =>
            {
                chart.OpenComponent<LineChart>(249);
                chart.AddComponentParameter(250, "Drawing", memoryChart);
                chart.AddComponentParameter(251, "Label", Text["ClusterOverview_MemoryChart"].Value);
                chart.AddComponentParameter(252, "OnSeriesToggle", EventCallback.Factory.Create(this, OnSeriesToggle));
                chart.AddComponentParameter(253, "Empty", (RenderFragment)(empty =>
                {
                    empty.OpenComponent<Hint>(254);
                    empty.AddComponentParameter(255, "data-message", "ClusterOverview_HistoryStarts");
                    empty.AddComponentParameter(256, "Text", Text["ClusterOverview_HistoryStarts"].Value);
                    empty.CloseComponent();
                }));
                chart.CloseComponent();
            }));
            builder.CloseComponent();

            // The origin note renders only when the drawing names an origin. The proxy-forbidden
            // hint sits inside that note, so without an origin it is not shown either.
            if (Drawing.Origin is { } origin)
            {
                builder.OpenElement(257, "div");
                builder.AddAttribute(258, "class", "cluster-overview-source");
                builder.AddAttribute(259, Scope);
                builder.OpenComponent<Hint>(260);
                builder.AddComponentParameter(261, "data-message", origin.Key);
                builder.AddComponentParameter(262, "Text", origin.Text);
                builder.CloseComponent();
                if (Drawing.ProxyForbidden)
                {
                    builder.OpenComponent<Hint>(263);
                    builder.AddComponentParameter(264, "data-message", "ClusterOverview_ProxyForbidden");
                    builder.AddComponentParameter(265, "Text", Text["ClusterOverview_ProxyForbidden"].Value);
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }

            builder.OpenComponent<DialogGroup>(266);
            builder.AddComponentParameter(267, "Title", Text["ClusterOverview_Nodes"].Value);
            builder.AddComponentParameter(268, "ChildContent", (RenderFragment)(table =>
            {
                table.OpenElement(269, "div");
                table.AddAttribute(270, "class", "cluster-overview-table");
                table.AddAttribute(271, "role", "grid");
                table.AddAttribute(272, "tabindex", "0");
                table.AddAttribute(273, "aria-label", Text["ClusterOverview_Nodes"].Value);
                // The node list plus the header row, plus one more for the forbidden message row.
                // For example, 3 allowed nodes give 4, and a forbidden list with no nodes gives 2.
                table.AddAttribute(274, "aria-rowcount", overview.NodeList.Count + (overview.NodesForbidden ? 2 : 1));
                table.AddAttribute(275, "aria-activedescendant", ActiveRow);
                // Keyboard handling sits on the grid itself, which takes focus through tabindex 0,
                // while the active row is announced through aria-activedescendant.
                table.AddAttribute(276, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, PressAsync));
                table.AddAttribute(277, Scope);
                // Updated each time the grid renders; OnAfterRenderAsync hands it to the script.
                table.AddElementReferenceCapture(278, element => _table = element);

                table.OpenComponent<TableRow>(279);
                table.AddComponentParameter(280, "Header", true);
                table.AddComponentParameter(281, "ChildContent", (RenderFragment)(header =>
                {
                    foreach (var column in Columns)
                    {
                        header.OpenComponent<SortableHeader>(282);
                        header.AddComponentParameter(283, "Column", column);
                        header.AddComponentParameter(284, "Label", LabelOf(column));
                        header.AddComponentParameter(285, "Sort", Drawing.Sort);
                        header.AddComponentParameter(286, "SortChanged", EventCallback.Factory.Create(this, SortChanged));
                        // Keyed by column name, so the header components keep their identity
                        // across renders.
                        header.SetKey(column);
                        header.CloseComponent();
                    }
                }));
                table.CloseComponent();

                // When nodes are forbidden, a single unselectable row spans every column with the
                // message. Any rows in _nodes still follow it.
                if (overview.NodesForbidden)
                {
                    table.OpenComponent<TableRow>(287);
                    table.AddComponentParameter(288, "Class", "cluster-overview-table-empty");
                    table.AddComponentParameter(289, "Selectable", false);
                    table.AddComponentParameter(290, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<TableCell>(291);
                        row.AddComponentParameter(292, "Class", "cluster-overview-table-span");
                        row.AddComponentParameter(293, "aria-colspan", Columns.Length);
                        row.AddComponentParameter(294, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenElement(295, "span");
                            cell.AddAttribute(296, "class", "cluster-overview-table-message");
                            cell.AddAttribute(297, "data-message", NodesForbiddenText.Name);
                            cell.AddAttribute(298, Scope);
                            cell.AddContent(299, NodesForbiddenText.Value);
                            cell.CloseElement();
                        }));
                        row.CloseComponent();
                    }));
                    table.CloseComponent();
                }

                // Rows come from _nodes in the order the host gave, and this loop index is the
                // same index that _selection holds.
                for (var index = 0; index < _nodes.Count; index++)
                {
                    var node = _nodes[index];
                    table.OpenComponent<TableRow>(300);
                    table.AddComponentParameter(301, "id", RowId(node.Name));
                    table.AddComponentParameter(302, "Class", "cluster-overview-node");
                    table.AddComponentParameter(303, "Selected", _selection.Contains(index));
                    // The closure captures the name, not the index, so Click looks the row up
                    // again when the click fires.
                    table.AddComponentParameter(304, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, pointer => Click(node.Name, pointer)));
                    table.AddComponentParameter(305, "ondblclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(node)));
                    table.AddComponentParameter(306, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<TableCell>(307);
                        row.AddComponentParameter(308, "Class", "cluster-overview-name");
                        row.AddComponentParameter(309, "ChildContent", (RenderFragment)(cell => cell.AddContent(310, node.Name)));
                        row.CloseComponent();

                        row.OpenComponent<TableCell>(312);
                        row.AddComponentParameter(313, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenElement(314, "span");
                            cell.AddAttribute(315, "class", "cluster-overview-status");
                            cell.AddAttribute(316, Scope);
                            if (GlyphOf(node.Health) is { } glyph)
                            {
                                cell.OpenComponent<Icon>(317);
                                cell.AddComponentParameter(318, "Name", glyph);
                                cell.CloseComponent();
                            }
                            cell.OpenElement(319, "span");
                            cell.AddAttribute(320, "class", "cluster-overview-status-text");
                            cell.AddAttribute(321, Scope);
                            cell.AddContent(322, node.Status);
                            cell.CloseElement();
                            cell.CloseElement();
                        }));
                        row.CloseComponent();

                        row.OpenComponent<TableCell>(324);
                        row.AddComponentParameter(325, "Class", "cluster-overview-cpu");
                        row.AddComponentParameter(326, "data-millicores", node.CpuMillicores);
                        row.AddComponentParameter(327, "ChildContent", (RenderFragment)(cell =>
                            cell.AddContent(328, node.CpuMillicores is { } millicores ? CoresOf(millicores) : null)));
                        row.CloseComponent();

                        row.OpenComponent<TableCell>(330);
                        row.AddComponentParameter(331, "Class", "cluster-overview-cpu-share");
                        row.AddComponentParameter(332, "data-percent", WholePercentOf(node.CpuOfAllocatable));
                        row.AddComponentParameter(333, "ChildContent", (RenderFragment)(cell =>
                            cell.AddContent(334, PercentOf(node.CpuOfAllocatable))));
                        row.CloseComponent();

                        row.OpenComponent<TableCell>(336);
                        row.AddComponentParameter(337, "Class", "cluster-overview-memory");
                        row.AddComponentParameter(338, "data-bytes", node.MemoryBytes);
                        row.AddComponentParameter(339, "ChildContent", (RenderFragment)(cell =>
                            cell.AddContent(340, node.MemoryBytes is { } bytes ? BytesOf(bytes) : null)));
                        row.CloseComponent();

                        row.OpenComponent<TableCell>(342);
                        row.AddComponentParameter(343, "Class", "cluster-overview-memory-share");
                        row.AddComponentParameter(344, "data-percent", WholePercentOf(node.MemoryOfAllocatable));
                        row.AddComponentParameter(345, "ChildContent", (RenderFragment)(cell =>
                            cell.AddContent(346, PercentOf(node.MemoryOfAllocatable))));
                        row.CloseComponent();

                        row.OpenComponent<TableCell>(348);
                        row.AddComponentParameter(349, "Class", "cluster-overview-pods-of");
                        row.AddComponentParameter(350, "data-count", node.Pods);
                        row.AddComponentParameter(351, "data-allocatable", node.AllocatablePods);
                        row.AddComponentParameter(352, "ChildContent", (RenderFragment)(cell =>
                            cell.AddContent(353, Text["ClusterOverview_PodsOf", node.Pods, node.AllocatablePods].Value)));
                        row.CloseComponent();
                    }));
                    // Keyed by node name, so a row's component follows its node when the host
                    // reorders the list, instead of being reused for whichever node lands at that
                    // index.
                    table.SetKey(node.Name);
                    table.CloseComponent();
                }

                table.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// A tile's label and its figure, a progress bar between them when the capacity is chargeable, and
    /// its allocation and usage behind them.
    /// </summary>
    private RenderFragment Capacity(
        string name, string title, ClusterCapacityView capacity, bool nodesForbidden,
        Func<long, string?> write) => builder =>
    {
        // This fragment has its own builder, so its sequence numbers restart at 0 without clashing
        // with the summary's.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"cluster-overview-tile cluster-overview-{name}");
        builder.AddAttribute(2, "aria-label", title);
        builder.AddAttribute(3, Scope);
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "cluster-overview-tile-head");
        builder.AddAttribute(6, Scope);
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "cluster-overview-tile-title");
        builder.AddAttribute(9, Scope);
        builder.AddContent(10, title);
        builder.CloseElement();
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "cluster-overview-tile-value");
        // Only one of the two attributes gets a value: CPU tiles get millicores, every other name
        // gets bytes. A null value leaves the attribute out.
        builder.AddAttribute(13, "data-millicores", name == "cpu" ? capacity.Used : null);
        builder.AddAttribute(14, "data-bytes", name == "cpu" ? null : capacity.Used);
        builder.AddAttribute(15, Scope);
        // Missing usage is written as zero, while the bar below shows no value for it.
        builder.AddContent(16, write(capacity.Used ?? 0));
        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "cluster-overview-tile-detail");
        builder.AddAttribute(19, Scope);
        // Requested and allocatable fall back to the text 0 when the formatter returns null.
        builder.AddContent(20, Text["ClusterOverview_Requested", write(capacity.Requested) ?? "0", write(capacity.Allocatable) ?? "0"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenComponent<ProgressBar>(21);
        builder.AddComponentParameter(22, "class", "cluster-overview-capacity-bar");
        // Percent of allocatable; for example, 1500 used of 4000 gives 37.5. It is null when nodes
        // are forbidden, usage is unknown, or allocatable is zero or less, and that last test also
        // keeps the division off zero.
        builder.AddComponentParameter(23, "Value", !nodesForbidden && capacity is { Used: { } used, Allocatable: > 0 } ? used * 100d / capacity.Allocatable : (double?)null);
        // The same conditions apply, plus a null formatted allocatable; any of them gives the
        // of-nothing text instead.
        builder.AddComponentParameter(24, "IndicatedLabel", !nodesForbidden && capacity.Allocatable > 0 && write(capacity.Allocatable) is { } charged
            ? Text["ClusterOverview_OfSchedulable", charged].Value
            : Text["ClusterOverview_OfNothing"].Value);
        builder.CloseComponent();
        builder.CloseElement();
    };
}
