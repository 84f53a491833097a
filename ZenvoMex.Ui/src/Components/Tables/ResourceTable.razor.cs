/*
 * Draws a cluster's resource listing as a toolbar, usage and truncation notices, a data table and
 * a per-row action menu, and hands the user's filter, sort, hidden columns and selection back to
 * the host through the paired Changed callbacks. OnParametersSet rebuilds the columns when the
 * namespace or usage set changes, normalises the hidden keys, marks changed rows, drops cached
 * marks and statuses of rows that left the listing, and carries the selection onto a new listing.
 * OnParametersSetAsync then reports any selection that carrying had to alter. BuildRenderTree
 * records a snapshot of its inputs so ShouldRender can skip renders whose inputs are unchanged,
 * while ages and change marks redraw through their own observed states. A chosen menu key is
 * routed by ChooseAsync to the matching callback.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using System.Globalization;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Tables;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Jalronor.Sdk.Ui.Primitives.Tables;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Tables;

/// <summary>
/// The table of the resources of a cluster: the rows, the paging and the
/// usage are given by the page; the table draws them, carries the user's
/// filter, sort, hidden columns and selection back, and offers a menu of
/// actions per row.
/// </summary>
public sealed partial class ResourceTable : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The age of a row is counted again at this interval while the table is
    /// shown.
    /// </summary>
    public static readonly TimeSpan AgeInterval = TimeSpan.FromSeconds(10);

    /// <summary>
    /// How long a changed row wears its mark.
    /// </summary>
    public static readonly TimeSpan ChangeHighlight = TimeSpan.FromMilliseconds(1500);

    /// <summary>The keys of the columns the user may hide; the name column cannot hide.</summary>
    public static readonly IReadOnlyList<string> HideableKeys =
        ["namespace", "status", "age", "cpu", "memory", "cpu-share", "memory-share", "pods"];

    /// <summary>
    /// The number of rows past which the listing is cut, as the truncation
    /// hint says.
    /// </summary>
    private const int TheCut = 5_000;

    /// <summary>
    /// Menu item keys. ChooseAsync matches a chosen key against these; the two ending in a colon
    /// are prefixes with a payload appended, the name of a CopiedPart or a container name.
    /// </summary>
    private const string TheOpening = "open";
    private const string TheCopy = "copy";
    private const string TheCopyOf = "copy:";
    private const string TheScale = "scale";
    private const string TheRestart = "restart";
    private const string ThePause = "pause";
    private const string TheResume = "resume";
    private const string TheRevisions = "revisions";
    private const string TheLogs = "logs";
    private const string TheMetrics = "metrics";
    private const string TheTopology = "topology";
    private const string TheTimeline = "timeline";
    private const string TheForward = "forward";
    private const string TheTerminal = "terminal";
    private const string TheTerminalIn = "terminal:";
    private const string TheDeletion = "delete";
    /// <summary>
    /// Shared by ColumnKeyOf and ColumnOf, and by TheFirstSort's "name", so the name column's key
    /// maps both ways.
    /// </summary>
    private const string TheName = "name";

    /// <summary>
    /// Null while there is no listing; RowsDrawn turns that into null or an empty listing. A new
    /// reference counts as a new listing, both for pruning the caches and for carrying the
    /// selection in Carry.
    /// </summary>
    [Parameter]
    public TableRows<ResourceRowView> Rows { get; set; }

    /// <summary>
    /// Every row there is, and not just the ones the filter kept.
    /// </summary>
    [Parameter]
    public int Total { get; set; }

    /// <summary>
    /// Used twice: as the section's aria-label and as the data table's own label.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>
    /// The name the table's remembered layout is kept under; the table's own
    /// name where none is given.
    /// </summary>
    [Parameter]
    public string Table { get; set; }

    /// <summary>
    /// Part of the key that decides whether OnParametersSet rebuilds the columns; when false, the
    /// namespace goes to the table as an elsewhere column worded for all namespaces.
    /// </summary>
    [Parameter]
    public bool ShowNamespace { get; set; }

    /// <summary>
    /// With a listing of zero rows, the no-match or empty message is drawn only while this is
    /// false.
    /// </summary>
    [Parameter]
    public bool Loading { get; set; }

    /// <summary>
    /// <see cref="Loading"/> has outlasted the threshold: the rows that are
    /// here stay drawn and dim.
    /// </summary>
    [Parameter]
    public bool Slow { get; set; }

    /// <summary>
    /// There are more rows than the loader drew.
    /// </summary>
    [Parameter]
    public bool Truncated { get; set; }

    /// <summary>Whether the table is in view; the ages do not move while it is not.</summary>
    [Parameter]
    public Func<bool> InView { get; set; }

    /// <summary>
    /// Drawn only when the listing is empty, Total is zero, nothing is loading and Notice is null;
    /// its resource name goes out as data-message.
    /// </summary>
    [Parameter, EditorRequired]
    public required LocalizedString EmptyText { get; set; }

    /// <summary>
    /// Drawn above the body. Its presence also suppresses the EmptyText message.
    /// </summary>
    [Parameter]
    public RenderFragment Notice { get; set; }

    /// <summary>
    /// Whether the ages are counted again every <see cref="AgeInterval"/>.
    /// </summary>
    [Parameter]
    public bool Shown { get; set; } = true;

    /// <summary>
    /// FilterAsync writes the typed value here before raising FilterChanged, so the next draw
    /// already shows it.
    /// </summary>
    [Parameter]
    public string Filter { get; set; } = string.Empty;

    /// <summary>
    /// Raised with the new text on each change the search field reports.
    /// </summary>
    [Parameter]
    public EventCallback<string> FilterChanged { get; set; }

    /// <summary>
    /// SortAsync writes here before raising SortChanged, so the table and the Drawing snapshot hold
    /// the new sort.
    /// </summary>
    [Parameter]
    public TableSort Sort { get; set; } = TheFirstSort;

    /// <summary>
    /// Also the source OrderOf would read from to turn the sort into orderings.
    /// </summary>
    [Parameter]
    public EventCallback<TableSort> SortChanged { get; set; }

    /// <summary>
    /// Name A-Z is the order every listing opens in.
    /// </summary>
    public static TableSort TheFirstSort { get; } =
        TableSort.By("name", ListSortDirection.Ascending);

    /// <summary>
    /// The width each column opens at.
    /// </summary>
    private static readonly IReadOnlyDictionary<ResourceColumn, int> TheWidths =
        new Dictionary<ResourceColumn, int>
        {
            [ResourceColumn.Name] = 200,
            [ResourceColumn.Namespace] = 180,
            [ResourceColumn.Status] = 240,
            [ResourceColumn.Cpu] = 144,
            [ResourceColumn.Memory] = 144,
            [ResourceColumn.CpuShare] = 140,
            [ResourceColumn.MemoryShare] = 140,
            [ResourceColumn.Pods] = 80,
            [ResourceColumn.Age] = 80,
        };

    /// <summary>
    /// One shared empty listing keyed by row.Key: drawn when Rows is null and loading is not slow,
    /// and searched when pruning so a null Rows lets every cached key go.
    /// </summary>
    private static readonly TableRows<ResourceRowView> NoRows =
        TableRows<ResourceRowView>.Of(Array.Empty<ResourceRowView>(), row => row.Key);

    /// <summary>
    /// Passed straight through; TheWidths only supplies each column's DefaultWidth.
    /// </summary>
    [Parameter]
    public IReadOnlyDictionary<string, int> Widths { get; set; }

    /// <summary>
    /// The parent's callback is wrapped with this component as receiver and handed to the data
    /// table.
    /// </summary>
    [Parameter]
    public EventCallback<Jalronor.Sdk.Ui.Primitives.Tables.ColumnWidth> OnResizeColumn { get; set; }

    /// <summary>
    /// Which columns are hidden, by their key.
    /// </summary>
    [Parameter]
    public IReadOnlySet<string> Hidden { get; set; }

    /// <summary>The set to carry away, so the user's hiding survives the result redrawing.</summary>
    [Parameter]
    public EventCallback<IReadOnlySet<string>> HiddenChanged { get; set; }

    /// <summary>
    /// Which rows are selected, and among which listing.
    /// </summary>
    [Parameter]
    public ResourceSelection Selection { get; set; } = ResourceSelection.None;

    /// <summary>
    /// Raised by SelectAsync when the user selects, and by OnParametersSetAsync after Carry had to
    /// change the selection.
    /// </summary>
    [Parameter]
    public EventCallback<ResourceSelection> SelectionChanged { get; set; }

    /// <summary>
    /// The keys of the rows that changed; each is marked for
    /// <see cref="ChangeHighlight"/>.
    /// </summary>
    [Parameter]
    public IReadOnlySet<string> Changed { get; set; }

    /// <summary>
    /// While true a loader and hint are drawn in the toolbar, and UsageNotice stays silent about
    /// unreachable usage.
    /// </summary>
    [Parameter]
    public bool Reconnecting { get; set; }

    /// <summary>
    /// Bound to the toolbar's refresh button.
    /// </summary>
    [Parameter]
    public EventCallback OnRefresh { get; set; }

    /// <summary>
    /// Also the fallback of ChooseAsync: the open key and any key it does not otherwise recognise
    /// go here.
    /// </summary>
    [Parameter]
    public EventCallback<ResourceSummaryView> OnOpen { get; set; }

    /// <summary>
    /// The rows to delete: the row the menu was opened on, or the whole
    /// selection where that row is part of it.
    /// </summary>
    [Parameter]
    public EventCallback<IReadOnlyList<ResourceSummaryView>> OnDelete { get; set; }

    /// <summary>
    /// With a delegate, the single-row menu gets the copy submenu.
    /// </summary>
    [Parameter]
    public EventCallback<ResourceCopy> OnCopy { get; set; }

    /// <summary>
    /// Each single-row callback here both adds its menu line when it has a delegate and receives
    /// rows[0] when that line is chosen.
    /// </summary>
    [Parameter]
    public EventCallback<ResourceSummaryView> OnScale { get; set; }

    [Parameter]
    public EventCallback<ResourceSummaryView> OnRestart { get; set; }

    /// <summary>
    /// Pauses a rollout; offered only while the row is not paused.
    /// </summary>
    [Parameter]
    public EventCallback<ResourceSummaryView> OnPauseRollout { get; set; }

    /// <summary>
    /// Resumes a paused rollout; offered only while the row is paused.
    /// </summary>
    [Parameter]
    public EventCallback<ResourceSummaryView> OnResumeRollout { get; set; }

    /// <summary>
    /// Offered regardless of whether the rollout is paused.
    /// </summary>
    [Parameter]
    public EventCallback<ResourceSummaryView> OnRevisions { get; set; }

    [Parameter]
    public EventCallback<ResourceSummaryView> OnLogs { get; set; }

    [Parameter]
    public EventCallback<ResourceSummaryView> OnMetrics { get; set; }

    [Parameter]
    public EventCallback<ResourceSummaryView> OnTopology { get; set; }

    [Parameter]
    public EventCallback<ResourceSummaryView> OnTimeline { get; set; }

    /// <summary>
    /// In the demo host its menu line carries the reason it is unavailable.
    /// </summary>
    [Parameter]
    public EventCallback<ResourceSummaryView> OnForwardPort { get; set; }

    /// <summary>
    /// A shell into the resource, and the container chosen for it where the
    /// menu offered several.
    /// </summary>
    [Parameter]
    public EventCallback<ResourceTerminal> OnTerminal { get; set; }

    /// <summary>
    /// Reads a resource's containers for the terminal submenu.
    /// </summary>
    [Parameter]
    public Func<ResourceSummaryView, Task<IReadOnlyList<string>>> TerminalContainers { get; set; }

    /// <summary>The rows a drawing holds, reported after the table draws them.</summary>
    [Parameter]
    public EventCallback<int> OnRowsDrawn { get; set; }

    /// <summary>
    /// Only the Demo value changes anything: it fills UnavailableInTheDemo.
    /// </summary>
    [CascadingParameter]
    private DesktopHostKind Host { get; set; }

    /// <summary>
    /// Every visible text goes through this, so each key lookup follows the current UI culture.
    /// </summary>
    [Inject]
    private IStringLocalizer<ResourceTable> Text { get; set; }

    /// <summary>
    /// All clock reads use it: the local zone for TimeOf, due times and the timer for change marks,
    /// and the age of each row.
    /// </summary>
    [Inject]
    private TimeProvider Time { get; set; }

    /// <summary>
    /// Supplies the platform test for the open shortcut and the delete shortcut for the menu and
    /// the row shortcuts.
    /// </summary>
    [Inject]
    private Keyboard Keys { get; set; }

    /// <summary>
    /// Why an item is unavailable in the demo; null elsewhere.
    /// </summary>
    private string UnavailableInTheDemo =>
        Host == DesktopHostKind.Demo
            ? Text["ResourceTable_UnavailableInTheDemo"].Value
            : null;

    /// <summary>
    /// What the table's remembered layout is kept under.
    /// </summary>
    private string TableName =>
        string.IsNullOrWhiteSpace(Table) ? nameof(ResourceTable) : Table;

    /// <summary>
    /// Three cases: a listing is drawn as given; a null listing is passed as null only while
    /// loading is slow; otherwise an empty listing is drawn, so a fast load starts from empty rows.
    /// </summary>
    private TableRows<ResourceRowView> RowsDrawn =>
        Rows ?? (Loading && Slow ? null : NoRows);

    /// <summary>
    /// Always the normalised set OnParametersSet built or HideAsync stored, never Hidden itself
    /// directly.
    /// </summary>
    private IReadOnlySet<string> HiddenKeys => _hidden;

    /// <summary>
    /// A new shortcut each call that differs only in its shown key text by platform. It is only a
    /// label on the open line; it is not in _shortcuts, so PressAsync never sees it.
    /// </summary>
    private KeyShortcut TheOpeningShortcut => new()
    {
        Key = Keys.IsMac ? Text["ResourceTable_Open_Key_Mac"] : Text["ResourceTable_Open_Key"],
    };

    /// <summary>
    /// The identity of a row in this table: namespace and name.
    /// </summary>
    public static string KeyOf(ResourceSummaryView row)
    {
        // A null row fails here rather than inside the key derivation.
        ArgumentNullException.ThrowIfNull(row);

        // The same derivation ResourceRowView uses, so a key made from a summary matches row.Key
        // in marks, statuses and IndexOf lookups.
        return KeyOf(row.Namespace, row.Name);
    }

    /// <summary>The key for a namespace and a name — <see cref="ResourceRowView.KeyOf"/>, where a row may be absent.</summary>
    public static string KeyOf(string @namespace, string name) =>
        ResourceRowView.KeyOf(@namespace, name);

    /// <summary>
    /// The table's own key for a column.
    /// </summary>
    public static string ColumnKeyOf(ResourceColumn column) =>
        column switch
        {
            ResourceColumn.Name => TheName,
            ResourceColumn.Namespace => "namespace",
            ResourceColumn.Status => "status",
            ResourceColumn.Age => "age",
            ResourceColumn.Cpu => "cpu",
            ResourceColumn.Memory => "memory",
            ResourceColumn.CpuShare => "cpu-share",
            ResourceColumn.MemoryShare => "memory-share",
            ResourceColumn.Pods => "pods",
            _ => throw new ArgumentOutOfRangeException(nameof(column), column, "The column is none of the columns."),
        };

    /// <summary>
    /// The ordering a sort asks for, leaving out the columns this table does
    /// not have.
    /// </summary>
    public static IReadOnlyList<ResourceOrdering> OrderOf(TableSort sort)
    {
        // A null sort fails at once.
        ArgumentNullException.ThrowIfNull(sort);

        // Sized for every sorted column; columns this table lacks are dropped, so the list may end
        // shorter.
        var order = new List<ResourceOrdering>(sort.Columns.Count);

        // Order is kept, so the priority among sorted columns carries over to the orderings.
        foreach (SortedColumn sorted in sort.Columns)
        {
            // Keys ColumnOf does not know give null and are skipped; a sort on "name" descending
            // then "foo" yields one ordering, Name descending.
            if (ColumnOf(sorted.Column) is { } column)
            {
                // Ascending or any other direction gives Descending false.
                order.Add(new ResourceOrdering
                {
                    Column = column,
                    Descending = sorted.Direction == ListSortDirection.Descending,
                });
            }
        }

        // Empty when none of the sorted columns belongs to this table.
        return order;
    }

    /// <summary>
    /// The column a key names: the inverse of <see cref="ColumnKeyOf"/> —
    /// null where the key names no column this table has.
    /// </summary>
    private static ResourceColumn? ColumnOf(string key) =>
        key switch
        {
            TheName => ResourceColumn.Name,
            "namespace" => ResourceColumn.Namespace,
            "status" => ResourceColumn.Status,
            "age" => ResourceColumn.Age,
            "cpu" => ResourceColumn.Cpu,
            "memory" => ResourceColumn.Memory,
            "cpu-share" => ResourceColumn.CpuShare,
            "memory-share" => ResourceColumn.MemoryShare,
            "pods" => ResourceColumn.Pods,
            _ => null,
        };

    /// <summary>
    /// Which usage columns the table shows: a node's or a workload's.
    /// </summary>
    [Parameter]
    public UsageColumns UsageColumns { get; set; }

    [Parameter]
    public ResourceUsageView Usage { get; set; }

    /// <summary>The usage reads failed.</summary>
    [Parameter]
    public bool UsageLost { get; set; }

    /// <summary>The action the metrics-server notice offers; absent, the notice is shown without it.</summary>
    [Parameter]
    public EventCallback OnInstallMetricsServer { get; set; }

    /// <summary>Why the usage columns hold nothing, and since when where that is known.</summary>
    private (LocalizedString Message, DateTimeOffset? Lost)? UsageNotice
    {
        // Evaluated once per render, where the toolbar draws the notice.
        get
        {
            // Without usage columns there is never a notice, whatever Usage says.
            if (UsageColumns == UsageColumns.None)
            {
                // Null means no notice is drawn.
                return null;
            }
            else if (UsageLost || Usage?.Availability == UsageAvailabilityKind.Unreachable)
            {
                // While reconnecting nothing is said. Otherwise the dated message needs both
                // UsageLost and a known Usage.At; an Unreachable availability without UsageLost,
                // or a lost read with no At, gives the plain message and no moment. With a read
                // lost at a known time the message shows that moment in the local zone and the
                // toolbar writes it out as data-at.
                return Reconnecting ? null
                    : UsageLost && Usage?.At is { } unreadableAt
                    ? ((LocalizedString Message, DateTimeOffset? Lost)?)((
                        Text["ResourceTable_UsageUnreachableSince", TimeOf(unreadableAt)],
                        unreadableAt))
                    : ((LocalizedString Message, DateTimeOffset? Lost)?)(
                        (Text["ResourceTable_UsageUnreachable"], null));
            }
            else
            {
                // Any other availability, including a null Usage, gives no notice; only a missing
                // metrics server or a forbidden read speak.
                return Usage?.Availability switch
                {
                    UsageAvailabilityKind.MetricsServerMissing =>
                        ((LocalizedString Message, DateTimeOffset? Lost)?)(
                            (Text["ResourceTable_MetricsServerMissing"], null)),

                    UsageAvailabilityKind.Forbidden =>
                        ((LocalizedString Message, DateTimeOffset? Lost)?)(
                            (Text["ResourceTable_MetricsForbidden"], null)),

                    _ => null,
                };
            }
        }
    }

    /// <summary>
    /// A moment as shown: in this machine's zone.
    /// </summary>
    private string TimeOf(DateTimeOffset at) =>
        TimeZoneInfo.ConvertTime(at, Time.LocalTimeZone)
            .ToString("T", CultureInfo.CurrentCulture);

    /// <summary>
    /// Whether the notice offers installing the metrics server.
    /// </summary>
    private bool OffersTheMetricsServer =>
        UsageColumns != UsageColumns.None
        && Usage?.Availability == UsageAvailabilityKind.MetricsServerMissing
        && OnInstallMetricsServer.HasDelegate;

    /// <summary>
    /// The four plain columns have fixed labels; every other column is labelled by UsageLabelOf,
    /// whose share labels depend on UsageColumns.
    /// </summary>
    private string LabelOf(ResourceColumn column) =>
        column switch
        {
            ResourceColumn.Name => Text["ResourceTable_Name"],
            ResourceColumn.Namespace => Text["ResourceTable_Namespace"],
            ResourceColumn.Status => Text["ResourceTable_Status"],
            ResourceColumn.Age => Text["ResourceTable_Age"],
            _ => UsageLabelOf(column),
        };

    /// <summary>
    /// The label of a usage column, as the usage columns shown name it.
    /// </summary>
    private string UsageLabelOf(ResourceColumn column) =>
        column switch
        {
            ResourceColumn.CpuShare => UsageColumns == UsageColumns.Nodes
                ? Text["ResourceTable_CpuOfTheNode"]
                : Text["ResourceTable_CpuOfTheRequest"],
            ResourceColumn.MemoryShare => UsageColumns == UsageColumns.Nodes
                ? Text["ResourceTable_MemoryOfTheNode"]
                : Text["ResourceTable_MemoryOfTheLimit"],
            ResourceColumn.Cpu => Text["ResourceTable_Cpu"],
            ResourceColumn.Memory => Text["ResourceTable_Memory"],
            _ => Text["ResourceTable_Pods"],
        };

    /// <summary>
    /// What a usage reading says: cores from a thousand millicores and
    /// millicores below, memory in the biggest unit the bytes reach, pods as
    /// the count and the capacity; an exited pod's cpu and memory say it ended.
    /// </summary>
    private LocalizedString UsageTextOf(ResourceRowUsageView usage, ResourceColumn column)
    {
        // Case order matters: a measured number always wins, and the ended text is reached only
        // for cpu or memory without one. 250 millicores print as millicores, 2,500 as 2.50 cores.
        switch (column)
        {
            case ResourceColumn.Cpu when usage is not null && usage.CpuMillicores is { } cpu:
                return CpuOf(cpu);
            case ResourceColumn.Memory when usage is not null && usage.MemoryBytes is { } memory:
                return MemoryOf(memory);
            // The pods text needs both the count and the capacity; with either absent this falls
            // to the default case.
            case ResourceColumn.Pods when usage is not null && usage.Pods is { } pods && usage.PodCapacity is { } capacity:
                return Text["ResourceTable_PodsOf", pods.ToString("N0", CultureInfo.CurrentCulture), capacity.ToString("N0", CultureInfo.CurrentCulture)];
            // Reached only by cpu or memory lacking a number; a null usage leaves Metric null,
            // which is not Failed.
            case ResourceColumn.Cpu or ResourceColumn.Memory
                when usage?.Metric == PodMetricKind.Failed:
                return Text["ResourceTable_Usage_Ended"];
            // Null tells UsageCell there is nothing left to draw in the cell.
            default:
                return null;
        }
    }

    /// <summary>
    /// What a cpu or memory column says where no number was measured: still
    /// waiting on it, or none reported.
    /// </summary>
    private (LocalizedString Message, string Tooltip)? UnmeasuredOf(ResourceRowUsageView usage, ResourceColumn column)
    {
        // Only cpu and memory columns can be unmeasured; a null usage gives nothing.
        if (column is not (ResourceColumn.Cpu or ResourceColumn.Memory) || usage is null)
        {
            return null;
        }
        else if (usage.Metric == PodMetricKind.Pending)
        {
            // The tooltip goes out as a plain string, the message keeps its resource name for
            // data-message.
            return ((Text["ResourceTable_Usage_Awaiting"], Text["ResourceTable_Usage_Awaiting_Tooltip"].Value));
        }
        else if (usage.Metric == PodMetricKind.Unknown)
        {
            // An unknown metric gets the missing-number message and tooltip.
            return ((Text["ResourceTable_Usage_Missing"], Text["ResourceTable_Usage_Missing_Tooltip"].Value));
        }

        // Failed and any other metric fall through, leaving UsageTextOf to print a number or the
        // ended text.
        return null;
    }

    /// <summary>
    /// The share a share column draws; null for every other column.
    /// </summary>
    private static double? ShareOf(ResourceRowUsageView usage, ResourceColumn column) =>
        column switch
        {
            ResourceColumn.CpuShare => usage?.CpuShare,
            ResourceColumn.MemoryShare => usage?.MemoryShare,
            _ => null,
        };

    /// <summary>
    /// What a share column names in place of a share: the declared figure.
    /// </summary>
    private string DeclaredOf(ResourceRowUsageView usage, ResourceColumn column) =>
        column switch
        {
            ResourceColumn.CpuShare when usage?.CpuDeclaredMillicores is { } cpu => DeclaredCpuOf(cpu),
            ResourceColumn.MemoryShare when usage?.MemoryDeclaredBytes is { } memory => MemoryOf(memory),
            _ => null,
        };

    /// <summary>
    /// What a share column says where there is nothing to share against: no
    /// request, or no limit.
    /// </summary>
    private LocalizedString MissingOf(ResourceRowUsageView usage, ResourceColumn column)
    {
        // A share column only explains a missing base when it has no share to draw.
        switch (column)
        {
            // Cpu shares are taken against the request: with no share and the base flagged
            // missing, the cell says there is no request.
            case ResourceColumn.CpuShare when usage is not null && usage.CpuShare is null && usage.CpuBaseMissing:
                return Text["ResourceTable_NoRequest"];
            // Memory shares are taken against the limit in the same way.
            case ResourceColumn.MemoryShare when usage is not null && usage.MemoryShare is null && usage.MemoryBaseMissing:
                return Text["ResourceTable_NoLimit"];
            // Null lets UsageCell go on to its next choice.
            default:
                return null;
        }
    }

    /// <summary>Whether a share is past the whole it is bound by.</summary>
    private static bool IsOverTheWhole(double share) => share > 1;

    /// <summary>
    /// Critical only strictly above one: a share of 1.0 is None, 1.2 is Critical.
    /// </summary>
    private static ProgressStatus ProgressStatusOf(double share) =>
        IsOverTheWhole(share) ? ProgressStatus.Critical : ProgressStatus.None;

    /// <summary>
    /// The percent a share column shows, past a hundred where the share is.
    /// </summary>
    private string PercentOf(double share) =>
        Text["ResourceTable_Percent", WholePercentOf(share).ToString("N0", CultureInfo.CurrentCulture)];

    /// <summary>
    /// Rounded half away from zero: 0.125 gives 12.5 and then 13; 1.234 gives 123, so percents past
    /// a hundred stay as they are.
    /// </summary>
    private static int WholePercentOf(double share) =>
        (int)Math.Round(share * 100, MidpointRounding.AwayFromZero);

    /// <summary>Whole cores from a thousand millicores on, millicores below.</summary>
    private LocalizedString CpuOf(long millicores) =>
        millicores >= 1000
            ? Text["ResourceTable_Cores", (millicores / 1000.0).ToString("N2", CultureInfo.CurrentCulture)]
            : Text["ResourceTable_Millicores", millicores.ToString("N0", CultureInfo.CurrentCulture)];

    /// <summary>A declared figure prints as a whole number of cores where it is one.</summary>
    private string DeclaredCpuOf(long millicores) =>
        millicores >= 1000 && millicores % 1000 == 0
            ? Text["ResourceTable_Cores", (millicores / 1000).ToString("N0", CultureInfo.CurrentCulture)]
            : CpuOf(millicores);

    /// <summary>The biggest unit the bytes reach.</summary>
    private LocalizedString MemoryOf(long bytes)
    {
        // Binary units: 1,048,576 bytes to the mebibyte.
        const long TheMebibyte = 1024 * 1024;
        // And 1,073,741,824 bytes to the gibibyte.
        const long TheGibibyte = TheMebibyte * 1024;

        // The first bound the bytes stay under decides the unit: 512 prints as bytes, 3,000 as
        // about 3 KiB, 1,610,612,736 as 1.5 GiB. Kibibytes and mebibytes show whole numbers,
        // gibibytes one decimal.
        return bytes switch
        {
            < 1024 => Text["ResourceTable_Bytes", bytes.ToString("N0", CultureInfo.CurrentCulture)],
            < TheMebibyte => Text["ResourceTable_Kibibytes", (bytes / 1024.0).ToString("N0", CultureInfo.CurrentCulture)],
            < TheGibibyte => Text["ResourceTable_Mebibytes", (bytes / (double)TheMebibyte).ToString("N0", CultureInfo.CurrentCulture)],
            _ => Text["ResourceTable_Gibibytes", (bytes / (double)TheGibibyte).ToString("N1", CultureInfo.CurrentCulture)],
        };
    }

    /// <summary>
    /// Builds one column: every column is sortable, only the name column cannot hide, and its
    /// opening width comes from TheWidths, which has an entry for each of the nine columns.
    /// </summary>
    private DataColumn<ResourceRowView> ColumnOf(
        ResourceColumn column, RenderFragment<ResourceRowView> cell)
    {
        return new DataColumn<ResourceRowView>
        {
            Key = ColumnKeyOf(column),
            Label = LabelOf(column),
            Sortable = true,
            Hideable = column != ResourceColumn.Name,
            DefaultWidth = TheWidths[column],
            Cell = cell,
        };
    }

    /// <summary>
    /// Keeps the new sort locally so the next draw does not fall back to the old one before the
    /// parent answers.
    /// </summary>
    private Task SortAsync(TableSort sort)
    {
        // The assignment also changes the Drawing snapshot, so ShouldRender lets the next render
        // through.
        Sort = sort;

        return SortChanged.InvokeAsync(sort);
    }

    /// <summary>
    /// Same pattern as SortAsync, for the filter text.
    /// </summary>
    private Task FilterAsync(string filter)
    {
        Filter = filter;

        return FilterChanged.InvokeAsync(filter);
    }

    /// <summary>
    /// What the user hid is carried away rather than only drawn.
    /// </summary>
    private Task HideAsync(IReadOnlySet<string> hidden)
    {
        // Setting _hiddenGiven to this very set means that when the parent hands it back,
        // OnParametersSet sees the same reference and does not normalise again.
        Hidden = _hiddenGiven = hidden;
        // The user's set is stored as given, without the filtering to HideableKeys that
        // OnParametersSet applies to a new Hidden.
        _hidden = hidden;

        return HiddenChanged.InvokeAsync(hidden);
    }

    /// <summary>
    /// Which rows are selected — carried away together with the rows the
    /// places are among.
    /// </summary>
    private Task SelectAsync(RowSelection selection)
    {
        // The table's own selection, used on the next draw.
        _selection = selection;

        // Among records the listing the indexes refer to, so Carry can follow them onto a later
        // listing. Storing the same instance in _given makes Carry treat it as already applied
        // when the parent passes it back.
        Selection = _given = new ResourceSelection { Selected = selection, Among = Rows };

        // Raised after both fields are set.
        return SelectionChanged.InvokeAsync(Selection);
    }

    /// <summary>
    /// The table hands a row view; the callback gets the summary behind it.
    /// </summary>
    private Task OpenAsync(ResourceRowView row) =>
        OnOpen.InvokeAsync(row.Item);

    /// <summary>The rows a selection holds, in the current listing.</summary>
    private IReadOnlyList<ResourceSummaryView> RowsOf(RowSelection selection)
    {
        // Without a listing there is nothing to act on.
        TableRows<ResourceRowView> listing = Rows; if (listing is null) { return Array.Empty<ResourceSummaryView>(); }
        // Indexes at or past the current count are dropped, so a selection longer than the listing
        // yields only rows that exist; order follows the selection's indexes.
        var rows = new List<ResourceSummaryView>(); rows.AddRange(selection.Indexes.Where(place => place < listing.Count).Select(place => listing[place].Item));

        // May be shorter than the selection's count.
        return rows;
    }

    /// <summary>The rows a menu acts on — the whole selection where the menu
    /// was opened on a row of a selection of several, the row itself
    /// otherwise.</summary>
    private IReadOnlyList<ResourceSummaryView> RowsActedOn(
        RowSelection selection, int place, ResourceRowView item) =>
        selection.Count > 1 && selection.Contains(place)
            ? RowsOf(selection)
            : new[] { item.Item };

    /// <summary>
    /// Opens the row menu for the rows RowsActedOn picks and starts the container read where it
    /// applies.
    /// </summary>
    private void OpenTheMenu(TableRowMenu<ResourceRowView> menu)
    {
        // Three rows selected with the menu opened on one of them: all three. Opened on an
        // unselected row, or with only one row selected: that row alone.
        IReadOnlyList<ResourceSummaryView> rows = RowsActedOn(menu.Selection, menu.Place, menu.Item);
        // Containers read for an earlier menu are dropped, so the terminal line starts without a
        // submenu.
        _menuContainers = null;
        // Storing the menu changes the Drawing snapshot, which is what lets ShouldRender draw the
        // popup.
        _menu = (rows, menu.Origin, menu.Item);

        // A one-row menu reads the row's containers for the terminal submenu.
        if (rows is { Count: 1 } && OnTerminal.HasDelegate && TerminalContainers is { } read)
        {
            // Not awaited: the menu draws at once, and the read's result applies later only if the
            // same one-row menu is still open.
            ReadTheContainersAsync(rows[0], read);
        }
    }

    /// <summary>
    /// Completes a container read begun by OpenTheMenu.
    /// </summary>
    private async Task ReadTheContainersAsync(
        ResourceSummaryView row, Func<ResourceSummaryView, Task<IReadOnlyList<string>>> read)
    {
        // The read is the parent's own delegate; a failure surfaces from this task.
        IReadOnlyList<string> containers = await read(row);

        // The menu may have closed or been reopened on another row during the read; only a one-row
        // menu on this row, compared with ==, takes the result.
        if (_menu is { Rows: [var current] } && current == row)
        {
            // Read by TerminalItemOf and by ChooseAsync for the single-container case.
            _menuContainers = (row, containers);

            // The result arrives outside any event handler, so a render is requested; ShouldRender
            // sees the changed containers in the snapshot.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Handles the row shortcuts the data table reports.
    /// </summary>
    private Task PressAsync(TableRowShortcut<ResourceRowView> pressed)
    {
        // Only the delete shortcut acts, recognised by reference as the one entry OnInitialized
        // placed first in _shortcuts.
        if (!ReferenceEquals(pressed.Shortcut, _shortcuts[0]))
        {
            return Task.CompletedTask;
        }

        // Deletes straight away, with no menu: the selection where the row is one of several
        // selected, otherwise the row.
        return OnDelete.InvokeAsync(RowsActedOn(pressed.Selection, pressed.Place, pressed.Item));
    }

    /// <summary>
    /// Closes the menu and returns focus to the row it was opened on.
    /// </summary>
    private async Task CloseTheMenuAsync()
    {
        // With no menu open, for instance on Escape, nothing happens and focus is left where it
        // is.
        if (_menu is not { } closed)
        {
            return;
        }

        // Cleared before focusing, so the render that follows no longer draws the popup.
        _menu = null;

        // The reference is captured on render and is null until the data table has been drawn.
        if (_table is not null)
        {
            // Focus returns to the row the menu was opened on, kept in the menu tuple.
            await _table.FocusAsync(closed.Item);
        }
    }

    /// <summary>The items of a menu on several rows: only their deletion.</summary>
    private IReadOnlyList<PopupCell> MenuCellsOf(IReadOnlyList<ResourceSummaryView> rows)
    {
        // The count is what matters: several rows, or none, get the delete-only menu.
        if (rows.Count != 1)
        {
            // The label carries the number of rows to delete.
            return
            [
                new PopupLine
                {
                    Key = TheDeletion,
                    Label = Text["ResourceTable_DeleteMany", rows.Count],
                    Shortcut = Keys.DeleteShortcut,
                },
            ];
        }
        // Exactly one row gets the full menu.
        return MenuCellsOf(rows[0]);
    }

    /// <summary>
    /// Lines in a fixed order: open first, then the optional lines, a separator, and delete last.
    /// </summary>
    private IReadOnlyList<PopupCell> MenuCellsOf(ResourceSummaryView row)
    {
        // Open is always offered, with its shortcut shown as a label.
        var items = new List<PopupCell>
        {
            new PopupLine { Key = TheOpening, Label = Text["ResourceTable_Open"], Shortcut = TheOpeningShortcut },
        };

        // Each optional line appears only when its callback has a delegate.
        items.AddRange(OnCopy.HasDelegate ? [CopyItemOf(row)] : Array.Empty<PopupCell>());
        items.AddRange(OnScale.HasDelegate ? [new PopupLine { Key = TheScale, Label = Text["ResourceTable_Scale"] }] : Array.Empty<PopupCell>());
        items.AddRange(OnRestart.HasDelegate ? [new PopupLine { Key = TheRestart, Label = Text["ResourceTable_Restart"] }] : Array.Empty<PopupCell>());
        // Pause and resume are exclusive: StatusPaused picks which one may appear, and each still
        // needs its callback.
        items.AddRange(OnPauseRollout.HasDelegate && !row.StatusPaused
            ? [new PopupLine { Key = ThePause, Label = Text["ResourceTable_PauseRollout"] }] : Array.Empty<PopupCell>());
        items.AddRange(OnResumeRollout.HasDelegate && row.StatusPaused
            ? [new PopupLine { Key = TheResume, Label = Text["ResourceTable_ResumeRollout"] }] : Array.Empty<PopupCell>());
        items.AddRange(OnRevisions.HasDelegate ? [new PopupLine { Key = TheRevisions, Label = Text["ResourceTable_Revisions"] }] : Array.Empty<PopupCell>());
        items.AddRange(OnLogs.HasDelegate ? [new PopupLine { Key = TheLogs, Label = Text["ResourceTable_Logs"] }] : Array.Empty<PopupCell>());
        items.AddRange(OnMetrics.HasDelegate ? [new PopupLine { Key = TheMetrics, Label = Text["ResourceTable_Metrics"] }] : Array.Empty<PopupCell>());
        items.AddRange(OnTopology.HasDelegate ? [new PopupLine { Key = TheTopology, Label = Text["ResourceTable_Topology"] }] : Array.Empty<PopupCell>());
        items.AddRange(OnTimeline.HasDelegate ? [new PopupLine { Key = TheTimeline, Label = Text["ResourceTable_Timeline"] }] : Array.Empty<PopupCell>());
        // Outside the demo host Unavailable is null and the line is offered normally.
        items.AddRange(OnForwardPort.HasDelegate ? [new PopupLine { Key = TheForward, Label = Text["ResourceTable_ForwardPort"], Unavailable = UnavailableInTheDemo }] : Array.Empty<PopupCell>());
        // The terminal line may carry a container submenu once the read is in.
        items.AddRange(OnTerminal.HasDelegate ? [TerminalItemOf(row)] : Array.Empty<PopupCell>());
        // Separates the destructive line from the rest.
        items.Add(new PopupSeparator());
        // The same delete shortcut PressAsync answers is shown here.
        items.Add(new PopupLine { Key = TheDeletion, Label = Text["ResourceTable_Delete"], Shortcut = Keys.DeleteShortcut });

        return items;
    }

    /// <summary>
    /// The terminal item: a submenu of the containers where the row has
    /// several.
    /// </summary>
    private PopupLine TerminalItemOf(ResourceSummaryView row)
    {
        // A submenu only when containers were read for this very row and there are at least two;
        // with one or none the line has no children and choosing it opens the terminal with the
        // sole container or none.
        return new PopupLine { Key = TheTerminal, Label = Text["ResourceTable_Terminal"], Children = _menuContainers is { Item1: var pod, Item2.Count: > 1 } read && pod == row
            ? [.. read.Item2.Select(container => (PopupCell)new PopupLine
              {
                  // The chosen container rides on the key.
                  Key = TheTerminalIn + container,
                  Label = container,
              })]
            : null };
    }

    /// <summary>
    /// The copy submenu: the name always, the namespaced name only for a row with a namespace, and
    /// YAML. Each key is the copy prefix plus the CopiedPart name, such as "copy:Yaml", which
    /// ChooseAsync parses back.
    /// </summary>
    private PopupLine CopyItemOf(ResourceSummaryView row) => new()
    {
        Key = TheCopy,
        Label = Text["ResourceTable_Copy"],
        Children =
        [
            new PopupLine { Key = TheCopyOf + CopiedPart.Name, Label = Text["ResourceTable_Copy_Name"] },
            ..row.Namespace is not null
                ? new PopupCell[]
                  { new PopupLine { Key = TheCopyOf + CopiedPart.NamespacedName, Label = Text["ResourceTable_Copy_NamespacedName"] } }
                : Array.Empty<PopupCell>(),
            new PopupLine { Key = TheCopyOf + CopiedPart.Yaml, Label = Text["ResourceTable_Copy_Yaml"] },
        ],
    };

    /// <summary>
    /// What one menu item asks: the menu closes, and the matching callback is
    /// invoked.
    /// </summary>
    private async Task ChooseAsync(IReadOnlyList<ResourceSummaryView> rows, string key)
    {
        // The menu closes and focus returns before any callback runs.
        await CloseTheMenuAsync();

        // Delete gets every row the menu held; every other branch uses rows[0], since only a
        // one-row menu offers those lines.
        if (key == TheDeletion)
        {
            await OnDelete.InvokeAsync(rows);
        }
        else if (key == TheTerminal || key.StartsWith(TheTerminalIn, StringComparison.Ordinal))
        {
            // "terminal:app" opens in container "app". Plain "terminal" uses the one container
            // read for this row when exactly one was found, otherwise none.
            await OnTerminal.InvokeAsync(new ResourceTerminal
            {
                Row = rows[0],

                // The chosen container, or the only one the row has.
                Container = key.StartsWith(TheTerminalIn, StringComparison.Ordinal)
                    ? key[TheTerminalIn.Length..]
                    : _menuContainers is { Item1: { } pod, Item2.Count: 1 } read && pod == rows[0]
                        ? read.Item2[0]
                        : null,
            });
        }
        else if (key.StartsWith(TheCopyOf, StringComparison.Ordinal))
        {
            // The suffix is parsed back to the enum: "copy:Name" gives CopiedPart.Name. The keys
            // come from CopyItemOf, so each suffix is a name of the enum.
            await OnCopy.InvokeAsync(new ResourceCopy
            {
                Row = rows[0],
                Part = Enum.Parse<CopiedPart>(key[TheCopyOf.Length..]),
            });
        }
        else
        {
            // The remaining keys select their callback; the open key and anything unrecognised go
            // to OnOpen.
            await (key switch
            {
                TheScale => OnScale,
                TheRestart => OnRestart,
                ThePause => OnPauseRollout,
                TheResume => OnResumeRollout,
                TheRevisions => OnRevisions,
                TheLogs => OnLogs,
                TheMetrics => OnMetrics,
                TheTopology => OnTopology,
                TheTimeline => OnTimeline,
                TheForward => OnForwardPort,
                _ => OnOpen,
            }).InvokeAsync(rows[0]);
        }
    }

    /// <summary>
    /// The tick the ages are redrawn by: the count moves on only while the
    /// table is in view.
    /// </summary>
    private Task<long> TickAsync(CancellationToken cancellationToken) =>
        Task.FromResult(InView is not null && !InView() ? _ages.Value : _ages.Value + 1);

    /// <summary>A row's mark, made when first asked.</summary>
    private ObservedState<RowMark> MarkOf(string key) =>
        _marks.TryGetValue(key, out ObservedState<RowMark> mark)
            ? mark : _marks[key] = new ObservedState<RowMark>(RowMark.None);

    /// <summary>Marks what was changed, each for <see cref="ChangeHighlight"/> from now.</summary>
    private void Mark(IReadOnlySet<string> keys)
    {
        // An empty set changes nothing and leaves the timer as it is.
        if (keys.Count == 0)
        {
            return;
        }

        // One due time for the whole batch, so the marks set together also fade together.
        DateTimeOffset due = Time.GetUtcNow() + ChangeHighlight;

        foreach (string key in keys)
        {
            // Created on first use; the name cell observes this same state.
            ObservedState<RowMark> state = MarkOf(key);

            // A mark set while one is showing alternates: Changed becomes ChangedAgain,
            // ChangedAgain or None becomes Changed, so each change sets a value that differs from
            // the current one.
            state.Set(state.Value is RowMark.Changed ? RowMark.ChangedAgain : RowMark.Changed);

            // Overwrites any earlier due time, so a row changed again stays marked for the full
            // period from now.
            _marked[key] = due;
        }

        // Arms the timer for whichever due time comes first.
        Fade();
    }

    /// <summary>Erases the marks that have expired, and arms the timer for the one that expires next.</summary>
    private void Fade()
    {
        // One reading of the clock for every comparison in this pass.
        DateTimeOffset now = Time.GetUtcNow();
        DateTimeOffset next = DateTimeOffset.MaxValue;

        // Iterated over a copy because expired entries are removed inside the loop.
        foreach ((string key, DateTimeOffset due) in _marked.ToArray())
        {
            // A due time at or before now has expired.
            if (due <= now)
            {
                _marked.Remove(key);
                // Setting the state is what redraws the mark; no table render is needed.
                MarkOf(key).Set(RowMark.None);
            }
            else if (due < next)
            {
                // Tracks the earliest due time still pending.
                next = due;
            }
        }

        // Nothing left to fade: the timer is disarmed, if one was ever created.
        if (_marked.Count == 0)
        {
            _fading?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }
        else
        {
            // Created once, disarmed, with this component as state; the static callback posts Fade
            // onto the component's dispatcher through InvokeAsync.
            _fading ??= Time.CreateTimer(static s => _ = ((ResourceTable)s).InvokeAsync(((ResourceTable)s).Fade), this, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            // One shot at the earliest due time; marks due at 0.7 s and 1.5 s fire it at 0.7 s,
            // and that Fade rearms it for the remaining 0.8 s.
            _fading.Change(next - now, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>The words a health is named by.</summary>
    private string HealthOf(ResourceHealth health) =>
        health switch
        {
            ResourceHealth.Healthy => Words.Healthy,
            ResourceHealth.Progressing => Words.Progressing,
            ResourceHealth.Failing => Words.Failing,
            _ => Words.Warning,
        };

    /// <summary>The status words for the current UI culture; a change of
    /// culture drops the statuses composed in the old one.</summary>
    private ResourceTable.StatusWords Words
    {
        // The cached words are reused while the UI culture is unchanged.
        get
        {
            // The culture of this call's thread decides which words are used.
            CultureInfo culture = CultureInfo.CurrentUICulture;
            StatusWords words = _words;

            // Cultures compare with Equals, so an equal culture keeps the cache.
            if (words is not null && Equals(words.Culture, culture))
            {
                return words;
            }

            // Cached statuses were composed with the old words and would otherwise be reused in
            // the old language.
            _statuses.Clear();

            // Every word is read once per culture and kept with the culture it came from.
            return _words = new()
            {
                Culture = culture,
                Healthy = Text["ResourceTable_Healthy"],
                Progressing = Text["ResourceTable_Progressing"],
                Failing = Text["ResourceTable_Failing"],
                Warning = Text["ResourceTable_Warning"],
                Paused = Text["ResourceTable_Paused"],
                Ingress = Text["ResourceTable_Ingress"],
                Egress = Text["ResourceTable_Egress"],
                IngressAndEgress = Text["ResourceTable_IngressAndEgress"],
            };
        }
    }

    /// <summary>
    /// Returns a row's status text, composing it only when its status facts changed.
    /// </summary>
    private string StatusOf(ResourceRowView row)
    {
        // Read first on purpose: a culture change clears _statuses before the lookup below can hit
        // a stale entry.
        StatusWords words = Words;
        string key = row.Key;

        // A kept text is reused while the view is the same instance or carries equal status facts.
        if (_statuses.TryGetValue(key, out var kept) && SaysTheSame(kept.Row, row.Item))
        {
            return kept.Text;
        }

        // Composed in the words just read, so the cache holds text of one culture only.
        string text = Composed(row.Item, words);
        // Replaces any older entry under the same key.
        _statuses[key] = (row.Item, text);

        return text;
    }

    /// <summary>
    /// Whether two views carry the same status facts.
    /// </summary>
    private static bool SaysTheSame(ResourceSummaryView kept, ResourceSummaryView item) =>
        ReferenceEquals(kept, item)
        || kept.StatusText == item.StatusText
            && kept.StatusKeys == item.StatusKeys
            && kept.StatusPaused == item.StatusPaused
            && kept.StatusDirections == item.StatusDirections
            && Equals(kept.StatusCount, item.StatusCount)
            && kept.StatusReference == item.StatusReference;

    /// <summary>
    /// The status text of a row: its own text, or one composed from its keys,
    /// pause or directions, with its count and its reference.
    /// </summary>
    private string Composed(ResourceSummaryView row, StatusWords words)
    {
        // The first present source wins: own text, then the keys text, then the paused word, then
        // the directions. A paused row with keys shows the keys text, not the paused word.
        string status = row.StatusText
            ?? (row.StatusKeys is { } keys
                ? Text["ResourceTable_Keys", keys].Value
                : null)
            ?? (row.StatusPaused ? words.Paused : null)
            ?? DirectionsOf(row.StatusDirections, words);

        // The count is composed only where the row has one.
        string count = row.StatusCount is { } counted ? CountOf(counted) : null;

        // Status and count join through one text, either stands alone, and neither gives an empty
        // string.
        string composed = (status, count) switch
        {
            (not null, not null) => Text["ResourceTable_StatusAndCount", status, count],
            (not null, null) => status,
            (null, not null) => count,
            _ => string.Empty,
        };

        // Composed is never null here, so any reference is appended, even to an empty status.
        return composed is { } only && row.StatusReference is { } reference
            ? Text["ResourceTable_StatusAndReference", only, reference]
            : composed;
    }

    /// <summary>The icon a health is shown by.</summary>
    private static string GlyphOf(ResourceHealth health) => health switch
    {
        ResourceHealth.Healthy => "status/success",
        ResourceHealth.Progressing => "status/info",
        ResourceHealth.Failing => "status/error",
        ResourceHealth.Warning => "status/warning",
        _ => null,
    };

    /// <summary>
    /// No direction, or an unlisted one, gives null, leaving the status to end empty.
    /// </summary>
    private static string DirectionsOf(ResourcePolicyDirections? directions, StatusWords words) =>
        directions switch
        {
            ResourcePolicyDirections.Ingress => words.Ingress,
            ResourcePolicyDirections.Egress => words.Egress,
            ResourcePolicyDirections.IngressAndEgress => words.IngressAndEgress,
            _ => null,
        };

    /// <summary>
    /// Replicas pass the least and most as zero where absent; any unit not listed is worded as
    /// subjects.
    /// </summary>
    private string CountOf(ResourceCountView count) => count.Unit switch
    {
        ResourceCountUnit.Replicas =>
            Text["ResourceTable_Replicas", count.Value, count.Least.GetValueOrDefault(), count.Most.GetValueOrDefault()],
        ResourceCountUnit.ReadyAddresses => Text["ResourceTable_ReadyAddresses", count.Value],
        ResourceCountUnit.Rules => Text["ResourceTable_Rules", count.Value],
        _ => Text["ResourceTable_Subjects", count.Value],
    };

    /// <summary>
    /// Any unit not listed is worded as years.
    /// </summary>
    private string AgeOf(ResourceAgeView age) =>
        age.Unit switch
        {
            AgeUnit.Seconds => Text["ResourceTable_Seconds", age.Value],
            AgeUnit.Minutes => Text["ResourceTable_Minutes", age.Value],
            AgeUnit.Hours => Text["ResourceTable_Hours", age.Value],
            AgeUnit.Days => Text["ResourceTable_Days", age.Value],
            _ => Text["ResourceTable_Years", age.Value],
        };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // What is drawn is recorded as it is drawn: a render queued before the menu opened draws
        // the open menu, and ShouldRender must not take it for closed.
        _drawing = Drawing();

        // The sequence numbers are fixed literals, as diffing between renders requires.
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "resource-table");
        builder.AddAttribute(2, "aria-label", Label);

        // The toolbar holds the refresh button, the filter and, below, the reconnecting and usage
        // notices.
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "resource-table-toolbar");
        builder.AddAttribute(6, "role", "toolbar");
        builder.AddAttribute(7, "aria-label", Text["ResourceTable_Actions"].Value);

        builder.OpenComponent<ToolbarButton>(9);
        builder.AddComponentParameter(10, "data-action", "refresh");
        builder.AddComponentParameter(11, "Icon", "general/refresh");
        builder.AddComponentParameter(12, "Label", Text["ResourceTable_Refresh"].Value);
        // The parent's refresh callback is wrapped and bound to the button.
        builder.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create(this, OnRefresh));
        builder.CloseComponent();

        builder.OpenComponent<ToolbarSeparator>(15);
        builder.CloseComponent();

        // The field shows Filter and reports each edit through FilterAsync.
        builder.OpenComponent<SearchField>(17);
        builder.AddComponentParameter(18, "Variant", SearchFieldVariant.Toolbar);
        builder.AddComponentParameter(19, "Label", Text["ResourceTable_Filter"].Value);
        builder.AddComponentParameter(20, "Placeholder", Text["ResourceTable_Filter"].Value);
        builder.AddComponentParameter(21, "Value", Filter);
        builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, FilterAsync));
        builder.CloseComponent();

        // Drawn only while reconnecting; UsageNotice is silent then about unreachable usage.
        if (Reconnecting)
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "resource-table-reconnecting");
            builder.OpenComponent<Loader>(26);
            builder.CloseComponent();
            builder.OpenComponent<Hint>(28);
            builder.AddComponentParameter(29, "Text", Text["ResourceTable_Reconnecting"].Value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The getter runs once, here.
        if (UsageNotice is { } notice)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "resource-table-usage");
            // The message's resource name and the lost moment in round-trip invariant form go out
            // as data attributes next to the shown text.
            builder.AddAttribute(32, "data-message", notice.Message.Name);
            builder.AddAttribute(33, "data-at", notice.Lost?.ToString("O", CultureInfo.InvariantCulture));

            builder.OpenComponent<Hint>(35);
            builder.AddComponentParameter(36, "data-message", notice.Message.Name);
            builder.AddComponentParameter(37, "Text", notice.Message.Value);
            builder.AddComponentParameter(38, "Lines", 1);
            builder.CloseComponent();

            // The install link joins the notice only for a missing metrics server with a bound
            // callback.
            if (OffersTheMetricsServer)
            {
                builder.OpenComponent<Link>(39);
                builder.AddComponentParameter(40, "data-action", "install-metrics-server");
                builder.AddComponentParameter(41, "Label", Text["ResourceTable_MetricsServerInstall"].Value);
                builder.AddComponentParameter(42, "External", true);
                builder.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create(this, OnInstallMetricsServer));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        // Closes the toolbar, so both notices sit inside it.
        builder.CloseElement();

        // The hint names TheCut in current-culture digits, and the number itself as data-cut.
        if (Truncated)
        {
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "resource-table-hint");
            builder.AddAttribute(46, "data-cut", TheCut);
            builder.OpenComponent<Hint>(48);
            builder.AddComponentParameter(49, "Text",
                Text["ResourceTable_Truncated", TheCut.ToString("N0", CultureInfo.CurrentCulture)].Value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Host-supplied content, drawn as given.
        if (Notice is not null)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "resource-table-notice");
            builder.AddContent(53, Notice);
            builder.CloseElement();
        }

        builder.OpenElement(54, "div");
        // The stale class is added only when loading is slow and there are rows to dim; a slow
        // load with none keeps the plain class.
        builder.AddAttribute(55, "class",
            "resource-table-body " + (Slow && Rows is { Count: > 0 } ? "resource-table-stale" : null));

        // The data table does the drawing; this component supplies state and receives the user's
        // changes.
        builder.OpenComponent<DataTable<ResourceRowView>>(57);
        builder.AddComponentParameter(58, "Label", Label);
        // Rebuilt only when the namespace or usage set changes, so the same list is passed between
        // those changes.
        builder.AddComponentParameter(59, "Columns", _columns);
        builder.AddComponentParameter(60, "Rows", RowsDrawn);
        builder.AddComponentParameter(61, "ReservedRows", 1);
        builder.AddComponentParameter(62, "Sort", Sort);
        builder.AddComponentParameter(63, "SortChanged", EventCallback.Factory.Create<TableSort>(this, SortAsync));
        builder.AddComponentParameter(64, "TableName", TableName);
        builder.AddComponentParameter(65, "Widths", Widths);
        builder.AddComponentParameter(66, "OnResizeColumn",
            EventCallback.Factory.Create<Jalronor.Sdk.Ui.Primitives.Tables.ColumnWidth>(this, OnResizeColumn));
        // The normalised hidden set, not the Hidden parameter.
        builder.AddComponentParameter(67, "HiddenColumns", HiddenKeys);
        builder.AddComponentParameter(68, "HiddenColumnsChanged",
            EventCallback.Factory.Create<IReadOnlySet<string>>(this, HideAsync));
        // Empty when the namespace column is shown; otherwise it names the namespace as all
        // namespaces.
        builder.AddComponentParameter(69, "ElsewhereColumns", _elsewhere);
        builder.AddComponentParameter(70, "FirstSort", TheFirstSort);
        // The selection Carry or SelectAsync settled on, not Selection.Selected directly.
        builder.AddComponentParameter(71, "Selection", _selection);
        builder.AddComponentParameter(72, "SelectionChanged", EventCallback.Factory.Create<RowSelection>(this, SelectAsync));
        builder.AddComponentParameter(73, "OnOpen", EventCallback.Factory.Create<ResourceRowView>(this, OpenAsync));
        builder.AddComponentParameter(74, "OnRowMenu",
            EventCallback.Factory.Create<TableRowMenu<ResourceRowView>>(this, OpenTheMenu));
        // The delete shortcut alone, which PressAsync recognises by reference.
        builder.AddComponentParameter(75, "RowShortcuts", _shortcuts);
        builder.AddComponentParameter(76, "OnRowShortcut",
            EventCallback.Factory.Create<TableRowShortcut<ResourceRowView>>(this, PressAsync));
        // Escape closes any open menu and returns focus to its row.
        builder.AddComponentParameter(77, "OnEscape", EventCallback.Factory.Create(this, CloseTheMenuAsync));
        builder.AddComponentParameter(78, "OnRowsDrawn", EventCallback.Factory.Create<int>(this, OnRowsDrawn));
        // Kept so CloseTheMenuAsync can focus a row.
        builder.AddComponentReferenceCapture(79, value => _table = (DataTable<ResourceRowView>)value);
        builder.CloseComponent();

        // Only a listing that exists and is empty, with nothing loading, gets a message; a null
        // listing gets none.
        if (Rows is { Count: 0 } && !Loading)
        {
            // Rows exist but the filter kept none: the message repeats the filter text.
            if (Total > 0)
            {
                LocalizedString noMatch = Text["ResourceTable_NoMatch", Filter];

                builder.OpenElement(80, "p");
                builder.AddAttribute(81, "class", "resource-table-state resource-table-message");
                builder.AddAttribute(82, "data-message", noMatch.Name);
                builder.AddContent(84, noMatch.Value);
                builder.CloseElement();
            }
            else if (Notice is null)
            {
                builder.OpenElement(85, "p");
                builder.AddAttribute(86, "class", "resource-table-state resource-table-message");
                builder.AddAttribute(87, "data-message", EmptyText.Name);
                builder.AddContent(89, EmptyText.Value);
                builder.CloseElement();
            }
        }

        builder.CloseElement();

        // Drives the age clock: every AgeInterval it asks TickAsync for the next value of _ages
        // while Shown is true, and draws nothing itself.
        builder.OpenComponent<ObservedRegion<long>>(91);
        builder.AddComponentParameter(92, "State", _ages);
        builder.AddComponentParameter(93, "Refresh", (Func<CancellationToken, Task<long>>)TickAsync);
        builder.AddComponentParameter(94, "Interval", AgeInterval);
        // Shown false pauses ticking; InView only stops the count from moving.
        builder.AddComponentParameter(95, "Active", Shown);
        builder.AddComponentParameter(96, "ChildContent", _nothing);
        builder.CloseComponent();

        // The popup is drawn only while a menu is open.
        if (_menu is { } menu)
        {
            builder.OpenComponent<Popup>(97);
            // One row gets the full menu; several get delete only.
            builder.AddComponentParameter(98, "Cells", MenuCellsOf(menu.Rows));
            builder.AddComponentParameter(99, "Label", menu.Rows.Count == 1
                ? Text["ResourceTable_Menu", menu.Rows[0].Name].Value
                : Text["ResourceTable_MenuMany", menu.Rows.Count].Value);
            builder.AddComponentParameter(100, "Origin", menu.Origin);
            // The lambda captures this render's menu rows, so a choice acts on the rows the menu
            // was drawn for.
            builder.AddComponentParameter(101, "OnChoose",
                EventCallback.Factory.Create<string>(this, key => ChooseAsync(menu.Rows, key)));
            // Closing by the popup takes the same path as Escape.
            builder.AddComponentParameter(102, "OnClose", EventCallback.Factory.Create(this, CloseTheMenuAsync));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private RenderFragment<ResourceRowView> NameCell => row => builder =>
    {
        builder.OpenComponent<TableCell>(103);
        builder.AddComponentParameter(104, "Class", "resource-table-name");
        builder.AddAttribute(105, "ChildContent", (RenderFragment)(content =>
        {
            // The mark is drawn through an observed region on the row's own state from MarkOf, so
            // Mark and Fade change it by setting that state, without a render of the table.
            content.OpenComponent<ObservedRegion<RowMark>>(106);
            content.AddComponentParameter(107, "State", MarkOf(row.Key));
            content.AddComponentParameter(108, "Delay", TimeSpan.Zero);
            content.AddComponentParameter(109, "ChildContent", _mark);
            content.CloseComponent();
            // The name follows the mark in the same cell.
            content.AddContent(110, row.Item.Name);
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Static: it needs nothing from the instance.
    /// </summary>
    private static RenderFragment<ResourceRowView> NamespaceCell => row => builder =>
    {
        builder.OpenComponent<TableCell>(111);
        builder.AddComponentParameter(112, "Class", "resource-table-namespace");
        builder.AddAttribute(113, "ChildContent", (RenderFragment)(content =>
            content.AddContent(114, row.Item.Namespace)));
        builder.CloseComponent();
    };

    private RenderFragment<ResourceRowView> StatusCell => row => builder =>
    {
        builder.OpenComponent<TableCell>(115);
        builder.AddAttribute(116, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(117, "span");
            content.AddAttribute(118, "class", "resource-table-status");

            content.OpenElement(120, "span");
            content.AddAttribute(121, "class", "resource-table-status-icon");

            // Only the four known healths have a glyph; any other health draws the icon slot
            // empty.
            if (GlyphOf(row.Item.Health) is { } glyph)
            {
                content.OpenComponent<Icon>(123);
                content.AddComponentParameter(124, "Name", glyph);
                // The icon's label is the health word from Words, in the current culture.
                content.AddComponentParameter(125, "Label", HealthOf(row.Item.Health));
                content.CloseComponent();
            }

            content.CloseElement();

            content.OpenElement(127, "span");
            content.AddAttribute(128, "class", "resource-table-status-text");
            // The raw status facts go out as data attributes beside the composed text.
            content.AddAttribute(129, "data-status", row.Item.StatusText);
            content.AddAttribute(130, "data-keys", row.Item.StatusKeys);
            content.AddAttribute(131, "data-paused", row.Item.StatusPaused ? "true" : null);
            content.AddAttribute(132, "data-directions", row.Item.StatusDirections);
            content.AddAttribute(133, "data-count", row.Item.StatusCount?.Value);
            content.AddAttribute(134, "data-unit", row.Item.StatusCount?.Unit);
            content.AddAttribute(135, "data-least", row.Item.StatusCount?.Least);
            content.AddAttribute(136, "data-most", row.Item.StatusCount?.Most);
            content.AddAttribute(137, "data-reference", row.Item.StatusReference);
            // Composed text, reused from _statuses while the facts stay the same.
            content.AddContent(139, StatusOf(row));
            content.CloseElement();

            content.CloseElement();
        }));
        builder.CloseComponent();
    };

    /// <summary>The age cell is redrawn on each tick of the age clock.</summary>
    private RenderFragment<ResourceRowView> AgeCell => row => builder =>
    {
        // The age sits in an observed region on _ages, so each tick redraws ages without a render
        // of the table.
        builder.OpenComponent<TableCell>(140);
        builder.AddAttribute(141, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<ObservedRegion<long>>(142);
            content.AddComponentParameter(143, "State", _ages);
            content.AddComponentParameter(144, "Delay", TimeSpan.Zero);
            // The fragment ignores the tick value; its only job is to compute the age afresh
            // against Time on each redraw.
            content.AddComponentParameter(145, "ChildContent", AgeOf(row.Item.CreatedAt));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Returns the fragment the age region draws for one creation moment.
    /// </summary>
    private RenderFragment<long> AgeOf(DateTimeOffset createdAt) => _ =>
    {
        // Computed each time the region asks for its content, so a tick moves the age on.
        ResourceAgeView age = ResourceViews.AgeOf(createdAt, Time);

        return builder =>
        {
            builder.OpenElement(146, "span");
            builder.AddAttribute(147, "class", "resource-table-age");
            builder.AddAttribute(148, "data-age", age.Value);
            builder.AddAttribute(149, "data-unit", age.Unit);
            // Worded through the unit-picking overload above.
            builder.AddContent(151, AgeOf(age));
            builder.CloseElement();
        };
    };

    /// <summary>A usage cell: a share bar, a declared figure, why there is no
    /// number, or the reading itself.</summary>
    private RenderFragment<ResourceRowView> UsageCell(ResourceColumn column) => row => builder =>
    {
        // Each usage column gets a class named after its key.
        builder.OpenComponent<TableCell>(152);
        builder.AddComponentParameter(153, "Class", "resource-table-" + ColumnKeyOf(column));
        builder.AddAttribute(154, "ChildContent", (RenderFragment)(content =>
        {
            // A row without usage reaches every branch with null; all the helpers accept that.
            ResourceRowUsageView usage = row.Usage;

            // Choices in order, the first that applies winning: a share bar, a declared figure, a
            // missing base, an unmeasured number, the reading; if none applies the cell stays
            // empty.
            if (ShareOf(usage, column) is { } share)
            {
                string percent = PercentOf(share);

                content.OpenElement(155, "span");
                // The over class is added only for a share above one.
                content.AddAttribute(156, "class", "resource-table-share " + (IsOverTheWhole(share) ? "resource-table-share-over" : null));
                // The whole percent goes out as data, such as 130 for a share of 1.3.
                content.AddAttribute(157, "data-percent", WholePercentOf(share));
                content.OpenElement(159, "span");
                content.AddAttribute(160, "class", "resource-table-share-label");
                content.AddContent(162, percent);
                content.CloseElement();
                content.OpenComponent<ProgressBar>(164);
                content.AddComponentParameter(165, "Label", LabelOf(column));
                content.AddComponentParameter(166, "ShowsLabel", false);
                // Scaled to percent, so a share of 1.3 gives 130, past the bar's hundred.
                content.AddComponentParameter(167, "Value", share * 100);
                content.AddComponentParameter(168, "ValueText", percent);
                content.AddComponentParameter(169, "Status", ProgressStatusOf(share));
                content.CloseComponent();
                content.CloseElement();
            }
            else if (DeclaredOf(usage, column) is { } declared)
            {
                content.OpenElement(170, "span");
                content.AddAttribute(171, "class", "resource-table-declared");
                // Each share column writes only its own figure; the other attribute is null.
                content.AddAttribute(172, "data-millicores", column == ResourceColumn.CpuShare ? usage?.CpuDeclaredMillicores : null);
                content.AddAttribute(173, "data-bytes", column == ResourceColumn.MemoryShare ? usage?.MemoryDeclaredBytes : null);
                content.AddContent(175, declared);
                content.CloseElement();
            }
            else if (MissingOf(usage, column) is { } reason)
            {
                content.OpenElement(176, "span");
                content.AddAttribute(177, "class", "resource-table-missing");
                content.OpenComponent<Hint>(179);
                content.AddComponentParameter(180, "data-message", reason.Name);
                content.AddComponentParameter(181, "Text", reason.Value);
                content.AddComponentParameter(182, "Lines", 1);
                content.CloseComponent();
                content.CloseElement();
            }
            else if (UnmeasuredOf(usage, column) is { } unmeasured)
            {
                content.OpenElement(183, "span");
                content.AddAttribute(184, "class", "resource-table-missing");
                content.OpenComponent<Hint>(186);
                content.AddComponentParameter(187, "data-message", unmeasured.Message.Name);
                content.AddComponentParameter(188, "Text", unmeasured.Message.Value);
                content.AddComponentParameter(189, "Tooltip", unmeasured.Tooltip);
                content.AddComponentParameter(190, "Lines", 1);
                content.CloseComponent();
                content.CloseElement();
            }
            else if (UsageTextOf(usage, column) is { } value)
            {
                content.OpenElement(191, "span");
                content.AddAttribute(192, "class", "resource-table-value");
                content.AddAttribute(193, "data-message", value.Name);
                // As with the declared figures, each column writes only its own data attributes.
                content.AddAttribute(194, "data-millicores", column == ResourceColumn.Cpu ? usage?.CpuMillicores : null);
                content.AddAttribute(195, "data-bytes", column == ResourceColumn.Memory ? usage?.MemoryBytes : null);
                content.AddAttribute(196, "data-count", column == ResourceColumn.Pods ? usage?.Pods : null);
                content.AddAttribute(197, "data-capacity", column == ResourceColumn.Pods ? usage?.PodCapacity : null);
                content.AddContent(199, value.Value);
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Static and keyed on the mark value; None draws nothing, and the two marked states differ
    /// only by an extra class.
    /// </summary>
    private static readonly RenderFragment<RowMark> _mark = mark => mark switch
    {
        RowMark.Changed => builder =>
            builder.AddMarkupContent(200, "<span class=\"resource-table-changed\" aria-hidden=\"true\"></span>"),
        RowMark.ChangedAgain => builder =>
            builder.AddMarkupContent(201, "<span class=\"resource-table-changed resource-table-changed-again\" aria-hidden=\"true\"></span>"),
        _ => builder => { },
    };

    /// <summary>
    /// The age clock's region draws nothing; its value is observed by the age cells.
    /// </summary>
    private static readonly RenderFragment<long> _nothing = _ => builder => { };

    /// <summary>
    /// The tick count the age cells observe; TickAsync moves it on by one only while the table is
    /// in view.
    /// </summary>
    private readonly ObservedState<long> _ages = new(0);
    /// <summary>
    /// One observed state per row key, made lazily by MarkOf and dropped when the row leaves the
    /// listing.
    /// </summary>
    private readonly Dictionary<string, ObservedState<RowMark>> _marks = new(StringComparer.Ordinal);
    /// <summary>
    /// Due times of the marks still lit; Fade removes each as it expires.
    /// </summary>
    private readonly Dictionary<string, DateTimeOffset> _marked = new(StringComparer.Ordinal);
    /// <summary>
    /// Composed status per row key together with the view it came from, checked by SaysTheSame
    /// before reuse.
    /// </summary>
    private readonly Dictionary<string, (ResourceSummaryView Row, string Text)> _statuses = new(StringComparer.Ordinal);
    /// <summary>
    /// Empty until the first OnParametersSet builds them.
    /// </summary>
    private IReadOnlyList<DataColumn> _columns = [];
    private IReadOnlyList<ElsewhereColumn> _elsewhere = [];
    private IReadOnlyList<KeyShortcut> _shortcuts = [];
    /// <summary>
    /// Empty until Hidden is first normalised.
    /// </summary>
    private IReadOnlySet<string> _hidden = new HashSet<string>(StringComparer.Ordinal);
    /// <summary>
    /// The selection handed to the data table.
    /// </summary>
    private RowSelection _selection = RowSelection.None;
    private StatusWords _words;
    private DataTable<ResourceRowView> _table;
    /// <summary>
    /// The namespace flag and usage set the columns were built for; null forces the first build.
    /// </summary>
    private (bool Namespace, UsageColumns Usage)? _columnsOf;
    /// <summary>
    /// The last Hidden reference normalised, or the set HideAsync stored.
    /// </summary>
    private IReadOnlySet<string> _hiddenGiven;
    /// <summary>
    /// The last Selection Carry applied, or that SelectAsync or Tell set.
    /// </summary>
    private ResourceSelection _given;
    /// <summary>
    /// The listing Carry last applied, matched by reference.
    /// </summary>
    private TableRows<ResourceRowView> _rowsGiven;
    /// <summary>
    /// A selection Carry changed and OnParametersSetAsync has yet to report.
    /// </summary>
    private ResourceSelection _carried;
    /// <summary>
    /// The last Changed reference seen; only a new reference marks rows.
    /// </summary>
    private IReadOnlySet<string> _changedGiven;
    /// <summary>
    /// False until the first parameter set, so the Changed given at start marks nothing.
    /// </summary>
    private bool _changedSeen;
    private ITimer _fading;
    /// <summary>
    /// The open menu: the rows it acts on, where it opened, and the row that gets focus back.
    /// </summary>
    private (IReadOnlyList<ResourceSummaryView> Rows, PopupOrigin Origin, ResourceRowView Item)? _menu;
    /// <summary>
    /// Containers read for a one-row menu, with the row they belong to.
    /// </summary>
    private (ResourceSummaryView Row, IReadOnlyList<string> Containers)? _menuContainers;
    /// <summary>
    /// The inputs of the last render, compared in ShouldRender.
    /// </summary>
    private DrawnTable _drawing;
    /// <summary>
    /// Starts at one for the first render and counts each render ShouldRender lets through.
    /// </summary>
    internal int Renders { get; private set; } = 1;

    /// <summary>The marks kept, for the tests.</summary>
    internal int MarksKept => _marks.Count;

    /// <summary>
    /// The fade timer exists only once a mark has been armed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_fading is not null)
        {
            await _fading.DisposeAsync();
        }
    }

    /// <summary>
    /// A one-entry list; PressAsync compares its first entry by reference.
    /// </summary>
    protected override void OnInitialized() =>
        _shortcuts = [Keys.DeleteShortcut];

    protected override void OnParametersSet()
    {
        // On the first call _columnsOf is null and the pattern fails, so the columns are always
        // built once.
        if (_columnsOf is not var (ns, usage) || ns != ShowNamespace || usage != UsageColumns)
        {
            _columnsOf = (ShowNamespace, UsageColumns);
            // Each usage column's cell closes over its own column.
            _columns = ColumnsOfTheTable();

            _elsewhere = ShowNamespace
                ? Array.Empty<ElsewhereColumn>()
                : [new ElsewhereColumn { Key = ColumnKeyOf(ResourceColumn.Namespace), Label = Text["ResourceTable_Namespace"], Where = Text["ResourceTable_AllNamespaces"] }];
        }

        // A new Hidden is filtered to the hideable keys: {"name", "cpu", "x"} becomes {"cpu"}, and
        // a null Hidden becomes empty.
        if (ReferenceEquals(_hiddenGiven, Hidden) is false)
        {
            _hiddenGiven = Hidden;
            _hidden = new HashSet<string>(
                HideableKeys.Where(key => Hidden?.Contains(key) ?? false),
                StringComparer.Ordinal);
        }

        if (!ReferenceEquals(_changedGiven, Changed))
        {
            _changedGiven = Changed;

            // The first call only records Changed; later new references mark their keys.
            if (_changedSeen && Changed is not null)
            {
                Mark(Changed);
            }
        }

        // Set after the check, so only the first call skips marking.
        _changedSeen = true;

        // A new listing drops what was kept for rows no longer in it.
        if (!ReferenceEquals(Rows, _rowsGiven))
        {
            // Has to run before Carry, which overwrites _rowsGiven with the new listing.
            LetGoOfTheMarksGone();
            LetGoOfTheStatusesGone();
        }

        // Runs last, on the listing and selection just given.
        Carry();
    }

    protected override bool ShouldRender()
    {
        // Taken again now and compared with what the last render recorded.
        DrawnTable drawing = Drawing();

        // The snapshot compares each input with Equals; a collection passed again as the same
        // instance counts as unchanged, so new contents need a new instance to redraw.
        if (drawing == _drawing)
        {
            return false;
        }

        // Counts only the renders actually let through.
        Renders++;

        return true;
    }

    /// <summary>The first draw, for the tests that watch a table before any tick has made it differ.</summary>
    protected override void OnAfterRender(bool firstRender)
    {
        // Records a snapshot only where none was taken while drawing.
        if (firstRender && _drawing is null)
        {
            _drawing = Drawing();
        }
    }

    /// <summary>
    /// Every input a render reads, grouped in four tuples; EmptyText is compared by its text.
    /// </summary>
    private DrawnTable Drawing() => new(
        (Rows, Total, Loading, Slow, Truncated, Shown, Reconnecting),
        (Label, Table, EmptyText.Value, Notice, Filter, Sort, Widths),
        (_hidden, _selection, _columns, _elsewhere, _menu, _menuContainers),
        (UsageColumns, Usage, UsageLost));

    /// <summary>What a render draws with; a render whose inputs equal the last
    /// one's is skipped.</summary>
    private sealed record DrawnTable(
        object Listing,
        object Texts,
        object Arrangement,
        object Usage);

    /// <summary>The words a status is composed of, for one culture.</summary>
    private sealed record StatusWords
    {
        /// <summary>
        /// Compared in Words to decide whether the cached words still apply.
        /// </summary>
        public required CultureInfo Culture { get; init; }
        public required string Healthy { get; init; }
        public required string Progressing { get; init; }
        public required string Failing { get; init; }
        public required string Warning { get; init; }
        public required string Paused { get; init; }
        public required string Ingress { get; init; }
        public required string Egress { get; init; }
        public required string IngressAndEgress { get; init; }
    }

    /// <summary>
    /// The change mark a name cell draws for its row.
    /// </summary>
    internal enum RowMark
    {
        /// <summary>
        /// Nothing drawn.
        /// </summary>
        None = 0,
        /// <summary>
        /// A fresh change.
        /// </summary>
        Changed = 1,
        /// <summary>
        /// A change again while Changed was showing; Mark alternates between the two.
        /// </summary>
        ChangedAgain = 2,
    }

    private void LetGoOfTheMarksGone()
    {
        // Nothing kept, nothing to prune.
        if (_marks.Count is 0)
        {
            return;
        }

        // A null listing matches no key, so every mark goes.
        TableRows<ResourceRowView> rows = Rows ?? NoRows;

        foreach (string key in _marks.Keys.ToArray())
        {
            // Looked up by key in the new listing.
            if (rows.IndexOf(key) < 0)
            {
                _marks.Remove(key);
                // The due time goes too, so Fade no longer tracks a row that has left.
                _marked.Remove(key);
            }
        }
    }

    private void LetGoOfTheStatusesGone()
    {
        // Nothing cached, nothing to prune.
        if (_statuses.Count is 0)
        {
            return;
        }

        // As with the marks, a null listing drops every status.
        TableRows<ResourceRowView> rows = Rows ?? NoRows;

        foreach (string key in _statuses.Keys.ToArray())
        {
            if (rows.IndexOf(key) < 0)
            {
                // Statuses of rows still listed stay cached.
                _statuses.Remove(key);
            }
        }
    }

    /// <summary>Reports a selection the table carried across a new listing.</summary>
    protected override Task OnParametersSetAsync()
    {
        // Only a selection Carry changed is reported.
        if (_carried is not { } selection)
        {
            return Task.CompletedTask;
        }

        // Cleared first, so the change is reported once.
        _carried = null;

        // Raised after OnParametersSet has settled the selection.
        return SelectionChanged.InvokeAsync(selection);
    }

#pragma warning disable BL0007
    /// <summary>Carries the selection onto the current listing: an asked row
    /// is found by its key, and a selection among an earlier listing follows
    /// its rows to the new one.</summary>
    private void Carry()
    {
        // Neither the selection nor the listing changed by reference: nothing to carry.
        if (ReferenceEquals(Selection, _given) && ReferenceEquals(Rows, _rowsGiven))
        {
            return;
        }

        _given = Selection;
        // Recorded before any branch, so each pair is handled once.
        _rowsGiven = Rows;

        TableRows<ResourceRowView> rows = Rows;

        if (rows is null)
        {
            // With no listing the selection is taken as given, unmapped.
            _selection = Selection.Selected;

            return;
        }
        else if (Selection.Asked is { } asked)
        {
            // A row asked for by key and found at place 7 becomes the single selection 7 and is
            // reported back.
            if (rows.IndexOf(asked) is var place and >= 0)
            {
                _selection = RowSelection.Of(place);
                Tell(new ResourceSelection { Selected = _selection, Among = rows });
            }
            else
            {
                // A key not in the listing selects nothing, and nothing is reported.
                _selection = RowSelection.None;
            }
        }
        else if (Selection.Among is { } earlier && !ReferenceEquals(earlier, rows))
        {
            RowSelection selected = Selection.Selected;
            // Follows the rows from the earlier listing to their places in the new one.
            RowSelection carried = selected.Following(earlier, rows);

            _selection = carried;

            // Reported only when something was lost: three selected with one row gone leaves two
            // and is reported, as is a lost anchor or lead.
            if (carried.Count < selected.Count
                || (selected.Anchor is not null && carried.Anchor is null)
                || (selected.Lead is not null && carried.Lead is null))
            {
                Tell(new ResourceSelection { Selected = carried, Among = rows });
            }
        }
        else
        {
            // The same listing, or a selection tied to none: used as given.
            _selection = Selection.Selected;
        }
    }
#pragma warning restore BL0007

    private void Tell(ResourceSelection selection)
    {
        // Matching _given keeps the next Carry from acting again when the parent passes this
        // selection back.
        Selection = _given = selection;
        // Queued for OnParametersSetAsync to report.
        _carried = selection;
    }

    /// <summary>The usage columns the table draws: use and share for pods,
    /// and for nodes also the pods they hold; none for other kinds.</summary>
    private IReadOnlyList<ResourceColumn> UsageColumnsOfTheTable => UsageColumns switch
    {
        UsageColumns.Pods => [ResourceColumn.Cpu, ResourceColumn.Memory, ResourceColumn.CpuShare, ResourceColumn.MemoryShare],
        UsageColumns.Nodes => [ResourceColumn.Cpu, ResourceColumn.Memory, ResourceColumn.CpuShare, ResourceColumn.MemoryShare, ResourceColumn.Pods],
        _ => [],
    };

    /// <summary>The columns the table draws: the name, the namespace where
    /// shown, the status, the usage columns, and the age last.</summary>
    private IReadOnlyList<DataColumn> ColumnsOfTheTable()
    {
        // Name first and age last, whatever else is shown.
        var columns = new List<DataColumn>();

        columns.Add(this.ColumnOf(ResourceColumn.Name, NameCell));
        columns.AddRange(ShowNamespace ? [this.ColumnOf(ResourceColumn.Namespace, NamespaceCell)] : Array.Empty<DataColumn>());
        columns.Add(this.ColumnOf(ResourceColumn.Status, StatusCell));
        // Each usage column gets its own UsageCell bound to that column.
        columns.AddRange(UsageColumnsOfTheTable.Select(column => (DataColumn)this.ColumnOf(column, UsageCell(column))));
        columns.Add(this.ColumnOf(ResourceColumn.Age, AgeCell));

        // A new collection on each rebuild, so the snapshot sees changed columns.
        return [.. columns];
    }
}
