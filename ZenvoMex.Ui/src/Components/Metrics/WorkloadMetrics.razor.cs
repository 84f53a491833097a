/*
 * Renders the metrics panel for one workload from a parent-supplied WorkloadMetricsDrawing. It
 * draws a toolbar, then either a loader while the drawing has no metrics, or a body with summary
 * tiles and one ContainerMetrics child per container drawing. Every user action is passed up
 * through EventCallback parameters, and the component keeps no data of its own beyond the last
 * drawn Drawing and the window options. Re-rendering depends on reference identity: ShouldRender
 * draws again only when the parent supplies a different Drawing object, so a parent must replace
 * the drawing rather than change it in place.
 */
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using ZenvoMex.Contracts.Metrics;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Metrics;

public sealed class WorkloadMetrics : ComponentBase
{
    public const string TheIcon = "toolwindow/profiler";

    internal const int TheChartHeight = 180;

    /// <summary>
    /// Compared by exact, case-sensitive string equality with LastTerminationReason, and only this
    /// reason gets the error glyph on the last-end tile.
    /// </summary>
    private const string OutOfMemory = "OOMKilled";

    /// <summary>
    /// The Drawing reference most recently drawn, which ShouldRender compares by reference and not
    /// by value.
    /// </summary>
    private WorkloadMetricsDrawing? _drawn;

    /// <summary>
    /// Only Name is read here, to build the toolbar label.
    /// </summary>
    [Parameter, EditorRequired] public required ZenvoMex.Domain.Metrics.WorkloadReference Workload { get; set; }

    /// <summary>
    /// Read as a snapshot: changes made inside the same instance are not drawn until a new instance
    /// is assigned.
    /// </summary>
    [Parameter, EditorRequired] public required WorkloadMetricsDrawing Drawing { get; set; }

    /// <summary>Fires when the person picks another metrics source.</summary>
    [Parameter] public EventCallback<MetricsSourceView> SourceChanged { get; set; }

    /// <summary>Fires when the person asks the source dropdown to search again.</summary>
    [Parameter] public EventCallback OnSearchAgain { get; set; }

    /// <summary>Fires when the person picks another window.</summary>
    [Parameter] public EventCallback<UsageWindow> WindowChanged { get; set; }

    /// <summary>Fires when the person toggles a series in a container chart.</summary>
    [Parameter] public EventCallback<string> OnSeriesToggle { get; set; }

    /// <summary>Fires when the Events checkbox changes.</summary>
    [Parameter] public EventCallback<bool> ShowsEventsChanged { get; set; }

    /// <summary>Fires with the timeline entry behind a chart mark the person selects.</summary>
    [Parameter] public EventCallback<ZenvoMex.Contracts.Timeline.TimelineEntryView> OnEventSelect { get; set; }

    /// <summary>The toolbar's Refresh action.</summary>
    [Parameter] public EventCallback OnRefresh { get; set; }

    /// <summary>The toolbar's Open Manifest action.</summary>
    [Parameter] public EventCallback OnOpenManifest { get; set; }

    /// <summary>Fires with the recommendations to apply for one container.</summary>
    [Parameter] public EventCallback<IReadOnlyList<ZenvoMex.Contracts.Recommendations.RecommendationView>> OnApplyRecommendation { get; set; }

    /// <summary>
    /// Built once in OnInitialized, with one option per UsageWindow value in enum order, so labels
    /// are localized only at that moment. Each Value is the enum name, which ChooseAsync parses
    /// back.
    /// </summary>
    private IReadOnlyList<SegmentedOption> _windows = [];

    /// <summary>
    /// How many times this instance has rendered. The first render counts as one; after that the
    /// component renders again only when it is given a new Drawing instance.
    /// </summary>
    internal int Renders { get; private set; } = 1;

    [Inject] private IStringLocalizer<WorkloadMetrics> Text { get; set; } = default!;

    /// <summary>
    /// Storing the first Drawing here means a later parameter pass carrying the same instance is
    /// skipped by ShouldRender. Blazor does not call ShouldRender for the first render, which is
    /// why Renders starts at one.
    /// </summary>
    protected override void OnInitialized()
    {
        _drawn = Drawing;
        _windows =
        [
            .. Enum.GetValues<UsageWindow>().Select(window => new SegmentedOption { Value = window.ToString(), Label = LabelOf(window) }),
        ];
    }

    /// <summary>
    /// Example: the parent re-renders and passes the same Drawing, so this returns false and
    /// Renders stays at 1. Next it passes a new Drawing, so _drawn is swapped, Renders becomes 2,
    /// and the tree is rebuilt. This check also blocks the automatic refresh that follows this
    /// component's own event callbacks.
    /// </summary>
    protected override bool ShouldRender()
    {
        if (ReferenceEquals(Drawing, _drawn))
        {
            return false;
        }

        _drawn = Drawing;
        Renders++;
        return true;
    }

    /// <summary>
    /// Raises WindowChanged only for a name that parses and differs from the current window, so
    /// picking the window already shown raises nothing.
    /// </summary>
    private Task ChooseAsync(string value) =>
        Enum.TryParse(value, out UsageWindow window) && window != Drawing.Window
            ? WindowChanged.InvokeAsync(window)
            : Task.CompletedTask;

    /// <summary>
    /// Keys missing from Drawing.Marked are ignored without raising OnEventSelect.
    /// </summary>
    private Task SelectAsync(string key) =>
        Drawing.Marked.TryGetValue(key, out ZenvoMex.Contracts.Timeline.TimelineEntryView? entry)
            ? OnEventSelect.InvokeAsync(entry)
            : Task.CompletedTask;

    /// <summary>
    /// The default arm labels OneHour and any value not listed above.
    /// </summary>
    private string LabelOf(UsageWindow window) => window switch
    {
        UsageWindow.SixHours => Text["WorkloadMetrics_Window_SixHours"],
        UsageWindow.OneDay => Text["WorkloadMetrics_Window_OneDay"],
        UsageWindow.SevenDays => Text["WorkloadMetrics_Window_SevenDays"],
        _ => Text["WorkloadMetrics_Window_OneHour"],
    };

    /// <summary>
    /// Groups digits by the current culture, e.g. 12345 becomes "12,345" under en-US.
    /// </summary>
    private static string Number(long count) => count.ToString("N0", System.Globalization.CultureInfo.CurrentCulture);

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders. They
    /// must stay constant for each source position, and gaps in them are harmless.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "workload-metrics");

        builder.OpenComponent<Toolbar>(3);
        builder.AddComponentParameter(4, "Label", Text["WorkloadMetrics_Toolbar", Workload.Name].Value);
        builder.AddComponentParameter(5, "Variant", ToolbarVariant.Compact);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<SegmentedControl>(7);
            toolbar.AddComponentParameter(8, "Options", _windows);
            toolbar.AddComponentParameter(9, "Value", Drawing.Window.ToString());
            toolbar.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, ChooseAsync));
            toolbar.AddComponentParameter(11, "Label", Text["WorkloadMetrics_Window"].Value);
            toolbar.CloseComponent();

            // The source dropdown appears only when Sources is non-null. Its callbacks are
            // forwarded unchanged to the parent.
            if (Drawing.Sources is { } sources)
            {
                toolbar.OpenComponent<MetricsSourceDropdown>(12);
                toolbar.AddComponentParameter(13, "Sources", sources);
                toolbar.AddComponentParameter(14, "SourceChanged", SourceChanged);
                toolbar.AddComponentParameter(15, "OnSearchAgain", OnSearchAgain);
                toolbar.CloseComponent();
            }

            toolbar.OpenComponent<ToolbarButton>(16);
            toolbar.AddComponentParameter(17, "data-action", "refresh");
            toolbar.AddComponentParameter(18, "Icon", "general/refresh");
            toolbar.AddComponentParameter(19, "Label", Text["WorkloadMetrics_Refresh"].Value);
            toolbar.AddComponentParameter(20, "OnClick", OnRefresh);
            toolbar.CloseComponent();

            toolbar.OpenComponent<ToolbarButton>(22);
            toolbar.AddComponentParameter(23, "data-action", "manifest");
            toolbar.AddComponentParameter(24, "Icon", "fileTypes/text");
            toolbar.AddComponentParameter(25, "Label", Text["WorkloadMetrics_OpenManifest"].Value);
            toolbar.AddComponentParameter(26, "OnClick", OnOpenManifest);
            toolbar.CloseComponent();

            toolbar.OpenComponent<Checkbox>(28);
            toolbar.AddComponentParameter(29, "Label", Text["WorkloadMetrics_ShowEvents"].Value);
            toolbar.AddComponentParameter(30, "Checked", Drawing.ShowsEvents);
            toolbar.AddComponentParameter(31, "CheckedChanged", ShowsEventsChanged);
            toolbar.CloseComponent();
        }));
        builder.CloseComponent();

        // While Metrics is null only the busy loader is drawn below the toolbar, which itself
        // stays usable.
        if (Drawing.Metrics is not { } metrics)
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "workload-metrics-loading");
            builder.AddAttribute(34, "aria-busy", "true");
            builder.OpenComponent<Loader>(36);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "workload-metrics-body");

            // A workload that no longer exists gets a warning hint, but its summary and container
            // charts are still drawn below it.
            if (!metrics.Exists)
            {
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "workload-metrics-gone");
                builder.AddAttribute(42, "data-message", "WorkloadMetrics_Gone");
                builder.OpenComponent<Hint>(44);
                builder.AddComponentParameter(45, "Status", HintStatus.Warning);
                builder.AddComponentParameter(46, "Text", Text["WorkloadMetrics_Gone"].Value);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenComponent<DialogGroup>(47);
            builder.AddComponentParameter(48, "Title", Text["WorkloadMetrics_Summary"].Value);
            builder.AddAttribute(49, "ChildContent", (RenderFragment)(summary =>
            {
                summary.OpenElement(50, "div");
                summary.AddAttribute(51, "class", "workload-metrics-summary");

                // The first summary tile is replicas when both Ready and Desired are present,
                // otherwise phase when Phase is set, otherwise a pod count. Example: Ready 2 and
                // Desired 3 give a replicas tile with data-ready=2 and data-desired=3.
                if (metrics is { Ready: int ready, Desired: int desired })
                {
                    summary.AddContent(53, Tile(
                        "replicas",
                        Text["WorkloadMetrics_Replicas"],
                        Text["WorkloadMetrics_ReplicasReady", ready, desired],
                        null,
                        new Dictionary<string, object?> { ["data-ready"] = ready, ["data-desired"] = desired }));
                }
                else if (metrics.Phase is { } phase)
                {
                    summary.AddContent(54, Tile("phase", Text["WorkloadMetrics_Phase"], phase, null, null));
                }
                else
                {
                    summary.AddContent(55, Tile(
                        "pods",
                        Text["WorkloadMetrics_Pods"],
                        Number(metrics.Pods),
                        null,
                        new Dictionary<string, object?> { ["data-count"] = metrics.Pods }));
                }

                summary.AddContent(56, Tile(
                    "restarts",
                    Text["WorkloadMetrics_Restarts"],
                    Number(metrics.Restarts),
                    null,
                    new Dictionary<string, object?> { ["data-count"] = metrics.Restarts }));

                string? reason = metrics.LastTerminationReason;
                string? container = metrics.LastTerminationContainer;
                // The "ended" text and its data attributes need both the reason and the container.
                // The glyph below depends on the reason alone.
                bool ended = reason is not null && container is not null;

                summary.AddContent(58, Tile(
                    "ended",
                    Text["WorkloadMetrics_LastEnd"],
                    ended ? Text["WorkloadMetrics_EndedIn", reason!, container!] : Text["WorkloadMetrics_NeverEnded"],
                    reason == OutOfMemory ? "status/error" : null,
                    ended ? new Dictionary<string, object?> { ["data-reason"] = reason, ["data-container"] = container } : null));

                summary.CloseElement();
            }));
            builder.CloseComponent();

            // This empty hint tests metrics.Containers, while the loop below walks
            // Drawing.Containers, a separate list.
            if (metrics.Containers.Count == 0)
            {
                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "class", "workload-metrics-empty");
                builder.OpenComponent<Hint>(62);
                builder.AddComponentParameter(63, "Text", Text["WorkloadMetrics_NoContainers"].Value);
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Each child shares the workload-wide Applicable value and forwards its callbacks to
            // this component's parameters.
            foreach (ContainerMetricsDrawing container in Drawing.Containers)
            {
                builder.OpenComponent<ContainerMetrics>(64);
                builder.AddComponentParameter(65, "Drawing", container);
                builder.AddComponentParameter(66, "Applicable", Drawing.Applicable);
                builder.AddComponentParameter(67, "OnSeriesToggle", OnSeriesToggle);
                // Marks selected in a chart come back as keys and are resolved to timeline entries
                // by SelectAsync.
                builder.AddComponentParameter(68, "OnMarkSelect", EventCallback.Factory.Create<string>(this, SelectAsync));
                builder.AddComponentParameter(69, "OnApplyRecommendation", OnApplyRecommendation);
                // Keying by container name lets Blazor keep each ContainerMetrics instance with
                // its container when the order changes. Names must be unique among these siblings,
                // because duplicate keys make Blazor throw.
                builder.SetKey(container.Container.Name);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Returns a fragment added as a region, so its sequence numbers 71 to 86 are scoped apart from
    /// the caller's. The name becomes a CSS class suffix, and the title doubles as the section's
    /// accessible label.
    /// </summary>
    private static RenderFragment Tile(string name, string title, string value, string? glyph, IReadOnlyDictionary<string, object?>? data) =>
        tile =>
        {
            tile.OpenElement(71, "section");
            tile.AddAttribute(72, "class", "workload-metrics-tile workload-metrics-" + name);
            tile.AddAttribute(73, "aria-label", title);

            tile.OpenElement(75, "span");
            tile.AddAttribute(76, "class", "workload-metrics-tile-title");
            tile.AddContent(78, title);
            tile.CloseElement();

            tile.OpenElement(80, "span");
            tile.AddAttribute(81, "class", "workload-metrics-tile-value");
            // The data attributes go on the value span. A null dictionary adds no attributes.
            tile.AddMultipleAttributes(82, data);

            // The optional icon is placed before the value text.
            if (glyph is not null)
            {
                tile.OpenComponent<Icon>(84);
                tile.AddComponentParameter(85, "Name", glyph);
                tile.CloseComponent();
            }

            tile.AddContent(86, value);
            tile.CloseElement();

            tile.CloseElement();
        };
}
