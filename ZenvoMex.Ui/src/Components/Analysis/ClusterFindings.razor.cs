using System.Collections.Immutable;
using System.Globalization;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Trees;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using ZenvoMex.Contracts.Analysis;
using FindingRules = ZenvoMex.Domain.Analysis.FindingRules;
using ZenvoMex.Ui.Components.Metrics;
using ZenvoMex.Ui.Components.Topology;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Analysis;

/// <summary>
/// The cluster analysis as a findings card: a toolbar with the analyze button, the category filter and the
/// show-ignored toggle; the tree of the findings grouped by rule; and a resizable detail pane that explains
/// the selected finding. Before the first analysis the card shows a loader, with nothing found a hint.
/// </summary>
public sealed partial class ClusterFindings : ComponentBase
{
    /// <summary>The card's icon.</summary>
    public const string TheIcon = "toolwindow/problems@20x20";

    /// <summary>The tree's own element id — what the splitter controls and resizes.</summary>
    private const string TheTree = "cluster-findings-tree";

    /// <summary>The row-key prefix of a severity.</summary>
    internal const string TheSeverity = "severity|";

    /// <summary>The row-key prefix of a rule group.</summary>
    internal const string TheRule = "rule|";

    /// <summary>The row-key prefix of a finding's row.</summary>
    private const string TheFinding = "finding|";

    /// <summary>The row-key prefixes of the ignored findings: their root and their rule groups.</summary>
    internal const string TheIgnored = "ignored|", TheIgnoredRule = "ignored-rule|";

    /// <summary>
    /// Stable key for the "all categories" segment.
    /// </summary>
    private const string AllKey = "all";

    /// <summary>The intention bulb's icon.</summary>
    internal const string TheBulb = "editor/intentionBulb";

    /// <summary>The popup menu's keys for opening a resource row's manifest, metrics and log.</summary>
    private const string OpenManifestKey = "manifest", OpenMetricsKey = "metrics", OpenLogKey = "log";

    /// <summary>The topology opener's key — offered only for kinds the topology knows, and only with a delegate.</summary>
    private const string OpenTopologyKey = "topology";

    /// <summary>The timeline opener's key — offered only where a caller handles timelines.</summary>
    private const string OpenTimelineKey = "timeline";

    /// <summary>The keys that ignore a resource or its rule, and those that stop ignoring them.</summary>
    private const string IgnoreKey = "ignore", IgnoreRuleKey = "ignore-rule";
    /// <summary>
    /// A rule-wide suppression and a resource suppression each have their own stop key, but both
    /// lead to the same callback with the finding's suppression.
    /// </summary>
    private const string StopIgnoringKey = "stop-ignoring", StopIgnoringRuleKey = "stop-ignoring-rule";

    /// <summary>The narrowest either side of the splitter may get.</summary>
    private const int TheLeast = 200;

    /// <summary>The area's width assumed before the first measure.</summary>
    private const int TheUnmeasured = 1000;

    /// <summary>The kinds whose findings offer metrics and logs.</summary>
    private static readonly IReadOnlySet<string> TheKindsOfPods =
        new HashSet<string>(["Pod", "Deployment", "StatefulSet"], StringComparer.Ordinal);

    /// <summary>The width of the area the last measure reported.</summary>
    private int _area = TheUnmeasured;

    /// <summary>The open popup menu — its row key and its origin; `null` when shut.</summary>
    private (string Key, PopupOrigin Origin)? _menu;

    /// <summary>Whether `OnShown` has been raised — once, after the first render.</summary>
    private bool _shown;

    /// <summary>Whether the card's own state changed since the last render.</summary>
    private bool _moved;

    /// <summary>The parameters the last render drew from — the render gate's previous value.</summary>
    private (ClusterFindingsDrawing? Drawing, bool Analyzing, string? Failure, string? Selected, FindingCategory? Category, bool ShowIgnored, int? Width) _drawn;

    /// <summary>How many times the card has rendered.</summary>
    internal int Renders { get; private set; } = 1;

    /// <summary>The drawing the pane paints, or `null` while the first analysis runs — owned by the caller.</summary>
    [Parameter] public ClusterFindingsDrawing? Drawing { get; set; }

    /// <summary>Whether an analysis runs — the toolbar shows a loader.</summary>
    [Parameter] public bool Analyzing { get; set; }

    /// <summary>The last analysis's failure, shown above the findings; `null` otherwise.</summary>
    [Parameter] public string? Failure { get; set; }

    /// <summary>The selected row key, `null` before any selection.</summary>
    [Parameter] public string? Selected { get; set; }

    /// <summary>Raised when a row is chosen — the caller persists the key.</summary>
    [Parameter] public EventCallback<string> SelectedChanged { get; set; }

    /// <summary>Raised when a group's expansion state changes.</summary>
    [Parameter] public EventCallback<IReadOnlySet<string>> CollapsedChanged { get; set; }

    /// <summary>
    /// The category filter in force — `null` every category.
    /// </summary>
    [Parameter] public FindingCategory? Category { get; set; }

    /// <summary>Raised when the category changes — `null` for all categories.</summary>
    [Parameter] public EventCallback<FindingCategory?> CategoryChanged { get; set; }

    /// <summary>Whether the ignored findings are listed.</summary>
    [Parameter] public bool ShowIgnored { get; set; }

    /// <summary>Raised when the show-ignored toggle is clicked, with the new state.</summary>
    [Parameter] public EventCallback<bool> ShowIgnoredChanged { get; set; }

    /// <summary>Raised when a finding's "Ignore Resource" is chosen.</summary>
    [Parameter] public EventCallback<FindingView> OnIgnore { get; set; }

    /// <summary>Raised when "Ignore Rule" is chosen, with the rule's id.</summary>
    [Parameter] public EventCallback<string> OnIgnoreRule { get; set; }

    /// <summary>Raised when "Stop Ignoring" is chosen on an ignored finding, with its suppression.</summary>
    [Parameter] public EventCallback<FindingSuppressionView> OnStopIgnoring { get; set; }

    /// <summary>
    /// The preferred tree width in pixels — `null` half the area the last measure reported.
    /// </summary>
    [Parameter] public int? Width { get; set; }

    /// <summary>Raised with the new width when the splitter is moved.</summary>
    [Parameter] public EventCallback<int> OnResize { get; set; }

    /// <summary>Raised when the analysis should run again — the toolbar's button.</summary>
    [Parameter] public EventCallback OnAnalyze { get; set; }

    /// <summary>
    /// Raised when a resource row is opened — a row of a failed rule never raises it.
    /// </summary>
    [Parameter] public EventCallback<FindingView> OnOpen { get; set; }

    /// <summary>Raised through a resource row's popup menu: its metrics.</summary>
    [Parameter] public EventCallback<FindingView> OnMetrics { get; set; }

    /// <summary>Raised through a resource row's popup menu: its log.</summary>
    [Parameter] public EventCallback<FindingView> OnLogs { get; set; }

    /// <summary>Raised through a resource row's popup menu: its topology — offered only with a delegate.</summary>
    [Parameter] public EventCallback<FindingView> OnTopology { get; set; }

    /// <summary>Raised through a resource row's popup menu or the detail's link: its timeline — offered only with a delegate.</summary>
    [Parameter] public EventCallback<FindingView> OnTimeline { get; set; }

    /// <summary>
    /// Raised when a finding's documentation link is clicked.
    /// </summary>
    [Parameter] public EventCallback<FindingView> OnLearnMore { get; set; }

    /// <summary>
    /// Raised when a finding's recommendation is applied.
    /// </summary>
    [Parameter] public EventCallback<FindingView> OnApplyRecommendation { get; set; }

    /// <summary>Raised once, after the first render.</summary>
    [Parameter] public EventCallback OnShown { get; set; }

    /// <summary>
    /// The time provider supplies the local zone used for every shown time, so tests can fix it.
    /// </summary>
    [Inject] private TimeProvider Time { get; set; } = null!;
    [Inject] private IStringLocalizer<ClusterFindings> Text { get; set; } = null!;
    /// <summary>
    /// The usage localizer formats cores and bytes the same way as the metrics components.
    /// </summary>
    [Inject] private IStringLocalizer<UsageAmounts> Amounts { get; set; } = null!;

    /// <summary>
    /// The options are rebuilt on each render so their labels follow the current culture; the "all"
    /// key stands for a null category.
    /// </summary>
    private IReadOnlyList<SegmentedOption> Categories => [
        new SegmentedOption { Value = AllKey, Label = Text["Findings_CategoryAll"] },
        new SegmentedOption { Value = nameof(FindingCategory.Failure), Label = Text["Findings_CategoryFailure"] },
        new SegmentedOption { Value = nameof(FindingCategory.Reliability), Label = Text["Findings_CategoryReliability"] },
        new SegmentedOption { Value = nameof(FindingCategory.Recommendation), Label = Text["Findings_CategoryRecommendation"] },
    ];

    /// <summary>
    /// With no preferred width the tree takes half the measured area; a stored width is clamped so
    /// neither side drops below the least width.
    /// </summary>
    private int WidthShown => Limits.Clamp(Width ?? _area / 2);

    /// <summary>The splitter's limits within the room the last measure found.</summary>
    private SplitterLimits Limits => new() { Minimum = TheLeast, Maximum = _area - TheLeast, Default = _area / 2 };

    /// <summary>The row key of a finding — its rule, kind, namespace, name, container and part.</summary>
    private static string KeyOf(FindingView finding)
        => $"{TheFinding}{finding.Rule}|{finding.Kind}|{finding.Namespace}|{finding.Name}|{finding.Container}|{finding.Part}";

    /// <summary>The row key of a finding's leaf in the tree.</summary>
    public static string KeyOfTheLeaf(FindingView finding)
    {
        // The key must match KeyOf exactly, since callers use it to select a leaf the tree built.
        ArgumentNullException.ThrowIfNull(finding);
        return KeyOf(finding);
    }

    /// <summary>
    /// Seeding the gate with the first parameters stops the first ShouldRender from counting as a
    /// change.
    /// </summary>
    protected override void OnInitialized()
        => _drawn = (Drawing, Analyzing, Failure, Selected, Category, ShowIgnored, Width);

    /// <summary>Renders only when a parameter or the card's own state changed.</summary>
    protected override bool ShouldRender()
    {
        // The drawing is compared by reference, so a caller must hand a new drawing to have
        // changed findings painted.
        var now = (Drawing, Analyzing, Failure, Selected, Category, ShowIgnored, Width);
        // _moved covers state the parameters do not carry: the menu and the measured area.
        if (!_moved && ReferenceEquals(now.Drawing, _drawn.Drawing) && now.Analyzing == _drawn.Analyzing
            && string.Equals(now.Failure, _drawn.Failure, StringComparison.Ordinal)
            && string.Equals(now.Selected, _drawn.Selected, StringComparison.Ordinal)
            && now.Category == _drawn.Category && now.ShowIgnored == _drawn.ShowIgnored && now.Width == _drawn.Width)
            return false;
        _drawn = now;
        _moved = false;
        // The count starts at one because the first render does not pass through ShouldRender.
        Renders++;
        return true;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // OnShown is raised once, even if the first-render flag were seen twice.
        if (!firstRender || _shown) return;
        _shown = true;
        await OnShown.InvokeAsync();
    }

    private static string ValueOf(FindingCategory? category) => category?.ToString() ?? AllKey;

    /// <summary>
    /// Any value that is not a category name, the "all" key included, maps to null, meaning every
    /// category.
    /// </summary>
    private Task ChooseAsync(string value) => CategoryChanged.InvokeAsync(
        Enum.TryParse<FindingCategory>(value, out var parsed) ? parsed : null);

    /// <summary>The reason the card has no findings to list — the analysis's namespace, or all namespaces.</summary>
    private LocalizedString EmptyOf(ClusterFindingsDrawing drawing)
    {
        // A category-specific empty text is used only when the analysis found something that the
        // filter hides; otherwise the plain empty text.
        var analysis = drawing.Analysis;
        return drawing.Category switch
        {
            FindingCategory.Failure when drawing.Found => Text["Findings_EmptyFailure", NamespaceOf(analysis)],
            FindingCategory.Reliability when drawing.Found => Text["Findings_EmptyReliability", NamespaceOf(analysis)],
            FindingCategory.Recommendation when drawing.Found => Text["Findings_EmptyRecommendation", NamespaceOf(analysis)],
            _ => Text["Findings_Empty", NamespaceOf(analysis)],
        };
    }

    /// <summary>
    /// The show-ignored toggle's label, with a text of its own for exactly one ignored finding.
    /// </summary>
    private string IgnoredLabelOf(ClusterFindingsDrawing drawing)
    {
        // Exactly one ignored finding gets its own text without a count; zero and many use the
        // counted text.
        var count = drawing.IgnoredCount;
        return count == 1 ? Text["Findings_IgnoredCountOne"] : Text["Findings_IgnoredCount", count];
    }

    /// <summary>
    /// Flips whether the ignored findings are listed.
    /// </summary>
    private Task ToggleIgnoredAsync() => ShowIgnoredChanged.InvokeAsync(!ShowIgnored);

    private string NamespaceOf(ClusterAnalysisView analysis)
        => analysis.Namespace ?? Text["Findings_AllNamespaces"];

    private string AtOf(ClusterAnalysisView analysis)
        => Text["Findings_At", TimeOf(analysis.At), NamespaceOf(analysis)];

    /// <summary>An instant as a short time in the clock's local zone, or a dash when there is none.</summary>
    private string TimeOf(DateTimeOffset? instant) => instant is { } on
        ? TimeZoneInfo.ConvertTime(on, Time.LocalTimeZone).ToString("t", CultureInfo.CurrentCulture)
        : "—";

    /// <summary>A finding's resource — namespace slash name for a namespaced resource, the name alone otherwise.</summary>
    internal static string ResourceOf(FindingView finding)
        => finding.Namespace is null ? finding.Name : $"{finding.Namespace}/{finding.Name}";

    /// <summary>Hands the tree's expansion back to the caller as the collapsed groups.</summary>
    private Task ExpandAsync(IReadOnlySet<string> expanded)
        => Drawing is { } drawing ? CollapsedChanged.InvokeAsync(drawing.CollapsedWhen(expanded)) : Task.CompletedTask;

    /// <summary>
    /// The failed-analysis rule group is treated as no rule, so it offers no "Ignore Rule" and uses
    /// the plain menu title.
    /// </summary>
    private static string? RuleOf(string key)
        => key is not null && key.StartsWith(TheRule, StringComparison.Ordinal) && key[TheRule.Length..] != FindingRules.AnalysisRuleFailed.Id
            ? key[TheRule.Length..] : null;

    /// <summary>
    /// The tree's Open: a resource row opens its finding; any other row nothing.
    /// </summary>
    private Task ActivateAsync(string key)
    {
        // Rows of a failed analysis rule and group rows open nothing.
        if (Drawing?.FindingOf(key) is not { } finding || !IsAResource(finding)) return Task.CompletedTask;
        return OnOpen.InvokeAsync(finding);
    }

    /// <summary>
    /// Whether a finding names a real resource — every finding but those a failed analysis rule emits.
    /// </summary>
    private static bool IsAResource(FindingView finding)
        => finding.Kind != "AnalysisRule";

    private void OpenMenu(TreeMenuRequest asked)
    {
        // A row with no menu opens nothing, so the popup never shows empty.
        if (asked.Key is not { } key || Drawing is not { } drawing || MenuOf(drawing, key) is null) return;
        _menu = (key, asked.Origin);
        // The menu lives in card state, so the render gate has to be told it changed.
        _moved = true;
    }

    private void CloseMenu()
    {
        _menu = null;
        _moved = true;
    }

    /// <summary>
    /// The popup menu of a row: a resource row's full menu, a rule group's "Ignore Rule", none for any other row.
    /// </summary>
    private IReadOnlyList<PopupCell>? MenuOf(ClusterFindingsDrawing drawing, string key)
    {
        // A non-finding row gets a menu only if it is a rule group other than the failed rule's.
        if (drawing.FindingOf(key) is not { } finding)
            return RuleOf(key) is null ? null : [new PopupLine { Key = IgnoreRuleKey, Label = Text["Findings_IgnoreRule"] }];
        // Findings of a failed rule are not resources and have no menu.
        if (!IsAResource(finding)) return null;
        return MenuOf(finding);
    }

    /// <summary>The full resource-row menu.</summary>
    private IReadOnlyList<PopupCell> MenuOf(FindingView finding)
    {
        var cells = new List<PopupCell>
        {
            new PopupLine { Key = OpenManifestKey, Label = Text["Findings_OpenManifest"] },
        };
        // Metrics and logs are offered only for pods, deployments and stateful sets.
        cells.AddRange(TheKindsOfPods.Contains(finding.Kind)
            ? [
                new PopupLine { Key = OpenMetricsKey, Label = Text["Findings_OpenMetrics"] },
                new PopupLine { Key = OpenLogKey, Label = Text["Findings_OpenLog"] },
            ]
            : []);
        // Topology needs both a handler and a kind the topology knows.
        cells.AddRange(OnTopology.HasDelegate && ClusterTopology.Kinds.Contains(finding.Kind)
            ? [new PopupLine { Key = OpenTopologyKey, Label = Text["Findings_OpenTopology"] }]
            : []);
        cells.AddRange(OnTimeline.HasDelegate
            ? [new PopupLine { Key = OpenTimelineKey, Label = Text["Findings_OpenTimeline"] }]
            : []);
        cells.Add(new PopupSeparator());
        // An ignored finding offers only the stop matching its suppression: a suppression with a
        // kind is per resource, one without is per rule.
        cells.AddRange(finding.Ignored is not null
            ? [finding.Ignored.Kind is not null
                ? new PopupLine { Key = StopIgnoringKey, Label = Text["Findings_StopIgnoring"] }
                : new PopupLine { Key = StopIgnoringRuleKey, Label = Text["Findings_StopIgnoringRule"] }]
            : [new PopupLine { Key = IgnoreKey, Label = Text["Findings_IgnoreResource"] },
               new PopupLine { Key = IgnoreRuleKey, Label = Text["Findings_IgnoreRule"] }]);
        return cells;
    }

    /// <summary>
    /// The menu's choice, by key: a finding's own, or the rule group's "Ignore Rule"; the menu closes first.
    /// </summary>
    private Task ChooseAsync(ClusterFindingsDrawing drawing, string key, string chosen)
    {
        // The menu closes before the callback so it is gone even if the callback fails or
        // re-renders.
        CloseMenu();
        if (drawing.FindingOf(key) is not { } finding)
            return RuleOf(key) is { } id && chosen == IgnoreRuleKey ? OnIgnoreRule.InvokeAsync(id) : Task.CompletedTask;
        return chosen switch
        {
            OpenMetricsKey => OnMetrics.InvokeAsync(finding),
            OpenLogKey => OnLogs.InvokeAsync(finding),
            OpenTopologyKey => OnTopology.InvokeAsync(finding),
            OpenTimelineKey => OnTimeline.InvokeAsync(finding),
            IgnoreKey => OnIgnore.InvokeAsync(finding),
            IgnoreRuleKey => OnIgnoreRule.InvokeAsync(finding.Rule),
            StopIgnoringKey or StopIgnoringRuleKey => finding.Ignored is { } suppression
                ? OnStopIgnoring.InvokeAsync(suppression) : Task.CompletedTask,
            _ => OnOpen.InvokeAsync(finding),
        };
    }

    private void Measure(int area)
    {
        // The area is held at no less than twice the least width, so the splitter's maximum never
        // falls below its minimum; e.g. 300 becomes 400.
        var limited = Math.Max(TheLeast * 2, area);
        // Only a changed width forces a render.
        _moved |= limited != _area;
        _area = limited;
    }
}
