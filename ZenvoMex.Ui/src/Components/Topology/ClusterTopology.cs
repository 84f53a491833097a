using System.Collections.Frozen;
using System.Linq;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Recommendations;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Contracts.Topology;
using ZenvoMex.Ui.Components.Metrics;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Graphs;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Topology;

/// <summary>
/// The cluster picture: the resources of a source and the connections between
/// them.
/// </summary>
public sealed class ClusterTopology : ComponentBase, IDisposable
{
    /// <summary>The catalog name of the component's icon.</summary>
    public const string TheIcon = "toolwindow/hierarchy";

    /// <summary>
    /// Where the area to open a resource in lives, so the splitter can say
    /// what it controls.
    /// </summary>
    private const string TheDetail = "cluster-topology-detail";

    /// <summary>
    /// The least width either side of the splitter keeps.
    /// </summary>
    private const int TheLeast = 240;

    /// <summary>
    /// The width of the detail until it is resized.
    /// </summary>
    private const int TheFirstWidth = 500;

    /// <summary>
    /// The area assumed until it is measured.
    /// </summary>
    private const int TheUnmeasured = 1200;

    private const string ManifestKey = "manifest";
    private const string MetricsKey = "metrics";
    private const string LogKey = "log";
    private const string TopologyKey = "topology";
    private const string TimelineKey = "timeline";

    private const string DirectionGroup = "direction";

    /// <summary>
    /// How long the search box waits after a keystroke before searching.
    /// </summary>
    public static readonly TimeSpan SearchPause = TimeSpan.FromMilliseconds(300);

    /// <summary>
    /// Has metrics of its own, so there is something to show.
    /// </summary>
    internal static readonly FrozenSet<string> TheKindsOfMetrics = new[]
    {
        "Deployment", "StatefulSet", "DaemonSet", "CronJob", "Pod",
    }.ToFrozenSet(StringComparer.Ordinal);

    /// <summary>
    /// Has logs of its own.
    /// </summary>
    internal static readonly FrozenSet<string> TheKindsOfLogs = new[]
    {
        "Deployment", "StatefulSet", "DaemonSet", "ReplicaSet", "Job", "Pod",
    }.ToFrozenSet(StringComparer.Ordinal);

    /// <summary>
    /// The kinds of resource the picture can hold.
    /// </summary>
    public static IReadOnlySet<string> Kinds { get; } = new[]
    {
        "Deployment", "StatefulSet", "DaemonSet", "ReplicaSet", "Job", "CronJob", "Pod",
        "Service", "Ingress", "ConfigMap", "Secret", "PersistentVolumeClaim", "PersistentVolume",
        "ServiceAccount", "Node", "NetworkPolicy", "HorizontalPodAutoscaler",
    }.ToFrozenSet(StringComparer.Ordinal);

    /// <summary>
    /// The search field, rendered from what was searched.
    /// </summary>
    private RenderFragment<(string Text, bool Invalid)>? _field;

    /// <summary>
    /// What the field says and whether that matches nothing in the picture,
    /// rendered together.
    /// </summary>
    private readonly ObservedState<(string Text, bool Invalid)> _searched = new((null, false));

    private SpacedAsk<string>? _search;

    /// <summary>
    /// The search last given by the parent or handed back to it.
    /// </summary>
    private string? _given;

    /// <summary>
    /// The names the search was last checked against.
    /// </summary>
    private object? _searchedIn;

    /// <summary>
    /// The items of the toolbar menu, with their texts.
    /// </summary>
    private (string Text, IReadOnlyList<PopupCell> Items) _showing;

    /// <summary>
    /// The options and the direction those items were built for.
    /// </summary>
    private (TopologyOptions Options, GraphDirection Direction) _showingOf;

    /// <summary>
    /// The drawing the last render happened from (<see cref="ShouldRender"/>).
    /// </summary>
    private ClusterTopologyDrawing? _drawn;

    /// <summary>
    /// The label above the toolbar, compared the same way.
    /// </summary>
    private string? _label;

    /// <summary>
    /// That something <see cref="ShouldRender"/> does not compare changed, so
    /// it does not skip the render that follows: the width, the menu, a
    /// reveal or the measured area.
    /// </summary>
    private bool _moved;

    /// <summary>
    /// The area the width may swallow, from <see cref="Measure"/>.
    /// </summary>
    private int _area = TheUnmeasured;

    /// <summary>
    /// The picture itself, to center once it is there.
    /// </summary>
    private GraphView? _graph;

    /// <summary>
    /// The node to center on once the picture is there
    /// (<see cref="OnAfterRenderAsync"/>).
    /// </summary>
    private string? _reveal;

    /// <summary>
    /// How wide the area is, or none yet.
    /// </summary>
    private int? _detail;

    /// <summary>
    /// The node and where the menu opens out of, or none.
    /// </summary>
    private (string Id, double X, double Y)? _menu;

    /// <summary>
    /// The title above the toolbar.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>
    /// What to show.
    /// </summary>
    [Parameter, EditorRequired]
    public required ClusterTopologyDrawing Drawing { get; set; }

    /// <summary>
    /// What to show, from the list boxes in the toolbar's menu.
    /// </summary>
    [Parameter]
    public EventCallback<TopologyOptions> OptionsChanged { get; set; }

    /// <summary>
    /// The flow's direction, from the menu.
    /// </summary>
    [Parameter]
    public EventCallback<GraphDirection> DirectionChanged { get; set; }

    /// <summary>
    /// Which resource to show the details of, and from the picture.
    /// </summary>
    [Parameter]
    public EventCallback<string> SelectedChanged { get; set; }

    /// <summary>
    /// What the search box says, when the parent holds it.
    /// </summary>
    [Parameter]
    public string? Search { get; set; }

    /// <summary>
    /// Told when the search box changes.
    /// </summary>
    [Parameter]
    public EventCallback<string?> SearchChanged { get; set; }

    /// <summary>
    /// Asked to load from the source again.
    /// </summary>
    [Parameter]
    public EventCallback OnRefresh { get; set; }

    /// <summary>
    /// Asked to open the resource's manifest.
    /// </summary>
    [Parameter]
    public EventCallback<TopologyResourceView> OnOpenManifest { get; set; }

    /// <summary>
    /// Asked to open the resource's metrics.
    /// </summary>
    [Parameter]
    public EventCallback<TopologyResourceView> OnOpenMetrics { get; set; }

    /// <summary>
    /// Asked to open the resource's log.
    /// </summary>
    [Parameter]
    public EventCallback<TopologyResourceView> OnOpenLog { get; set; }

    /// <summary>
    /// Asked to open the resource's own picture.
    /// </summary>
    [Parameter]
    public EventCallback<TopologyResourceView> OnOpenTopology { get; set; }

    /// <summary>
    /// Asked to open the resource's history.
    /// </summary>
    [Parameter]
    public EventCallback<TopologyResourceView> OnOpenTimeline { get; set; }

    /// <summary>
    /// Asked to open a finding on a resource.
    /// </summary>
    [Parameter]
    public EventCallback<FindingView> OnFinding { get; set; }

    [Inject]
    private IStringLocalizer<ClusterTopology> Text { get; set; } = default!;

    [Inject]
    private TimeProvider Clock { get; set; } = default!;

    /// <summary>
    /// Renders of the component.
    /// </summary>
    internal int Renders { get; private set; } = 1;

    /// <summary>
    /// The toolbar menu's text and items, built again only when the options
    /// or the direction change.
    /// </summary>
    private (string Text, IReadOnlyList<PopupCell> Items) Showing
    {
        get
        {
            var options = Drawing.Options;
            var direction = Drawing.Direction;
            // The items are reused while the same options instance and the same direction are
            // shown, so the menu gets the same list on every render. A changed option has to come
            // in as a new instance, as the with expressions in ChooseToShowAsync produce.
            if (ReferenceEquals(options, _showingOf.Options) && direction == _showingOf.Direction)
            {
                return _showing;
            }

            IReadOnlyList<PopupCell> items =
            [
                new PopupLine { Key = "GroupPods", Label = Text["Topology_GroupPods"], Checked = options.GroupPods },
                new PopupLine { Key = "ShowReplicaSets", Label = Text["Topology_ReplicaSets"], Checked = options.ShowReplicaSets },
                new PopupLine { Key = "ShowConfiguration", Label = Text["Topology_Configuration"], Checked = options.ShowConfiguration },
                new PopupLine { Key = "ShowNodes", Label = Text["Topology_Nodes"], Checked = options.ShowNodes },
                new PopupLine { Key = "ShowServiceAccounts", Label = Text["Topology_ServiceAccounts"], Checked = options.ShowServiceAccounts },
                new PopupLine { Key = "ShowNetworkPolicies", Label = Text["Topology_NetworkPolicies"], Checked = options.ShowNetworkPolicies },
                new PopupSeparator(),
                new PopupHeader { Text = Text["Topology_Direction"] },
                new PopupLine { Key = "LeftToRight", Label = Text["Topology_LeftToRight"], Checked = direction == GraphDirection.LeftToRight, Group = DirectionGroup },
                new PopupLine { Key = "TopToBottom", Label = Text["Topology_TopToBottom"], Checked = direction == GraphDirection.TopToBottom, Group = DirectionGroup },
            ];

            _showingOf = (options, direction);
            // The count of kinds shown is read only when the items are built again, so a change to
            // it alone, with the same options and direction, keeps the old text.
            _showing = (Text["Topology_ShownCount", Drawing.KindsShown, ClusterTopologyDrawing.Kinds], items);
            return _showing;
        }
    }

    /// <summary>
    /// The width of the detail, within the splitter's limits.
    /// </summary>
    private int DetailShown => Limits.Clamp(_detail ?? TheFirstWidth);

    /// <summary>
    /// How far the splitter may go in the measured area.
    /// </summary>
    private SplitterLimits Limits => new()
    {
        Minimum = TheLeast,
        Maximum = _area - TheLeast,
        Default = TheFirstWidth,
    };

    /// <inheritdoc/>
    protected override void OnInitialized()
    {
        // Built once so the observed region is given the same delegate on every render, and only
        // the search field redraws as the text changes.
        _field = FieldOf;
        // The search runs through InvokeAsync once the pause has passed, because the pause ends
        // outside the renderer's context.
        _search = new(Clock, SearchPause, InvokeAsync, SearchAsync);
        // The first render always goes ahead, so the values it draws from are recorded here for
        // ShouldRender's first comparison.
        _drawn = Drawing;
        _label = Label;
    }

    /// <inheritdoc/>
    protected override void OnParametersSet()
    {
        ArgumentNullException.ThrowIfNull(Drawing);

        // Keeps the text already in the box unless the parent has handed over a search it did not
        // have before.
        var text = _searched.Value.Text;
        // A search the parent sends back unchanged is not a new search. This includes the one just
        // handed to it in SearchAsync, which set the given search first so that it would match
        // here.
        if (!string.Equals(Search, _given, StringComparison.Ordinal))
        {
            _given = Search;
            // While a typed search still waits out its pause, the box keeps what the user typed,
            // so a late parent value does not overwrite typing in progress. The parent's value is
            // still recorded, so it is not taken again later.
            if (_search is not { Pending: true })
            {
                text = Search;
                // Clearing the names forces the check below to run for the new text even when the
                // drawing is unchanged.
                _searchedIn = null;
            }
        }

        // The invalid mark depends on the names the drawing can find, so it is computed again only
        // when a new set of names arrives, compared by reference. Otherwise every parameter update
        // would repeat the search.
        if (!ReferenceEquals(_searchedIn, Drawing.Names))
        {
            _searchedIn = Drawing.Names;
            _searched.Set((text, NotFound(text)));
        }
    }

    /// <inheritdoc/>
    protected override bool ShouldRender()
    {
        // Skips the render only when nothing changed: the same drawing instance, the same label
        // and no flag raised by a handler. The drawing is compared by reference, so a parent that
        // mutates the drawing it already passed is never redrawn; it must hand over a new
        // instance.
        if (!_moved &&
            ReferenceEquals(Drawing, _drawn) &&
            string.Equals(Label, _label, StringComparison.Ordinal))
        {
            return false;
        }

        // Records what this render is drawn from, so the next call compares against it. The flag
        // is cleared here, and a handler must raise it again before its change can be shown.
        _drawn = Drawing;
        _label = Label;
        _moved = false;
        // Counts only the renders that go ahead. It starts at 1 because the first render does not
        // consult this method.
        Renders++;
        return true;
    }

    /// <inheritdoc/>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Centering waits until after the render because the graph, and the node to center on,
        // exist only once it has been drawn. The pending node is cleared before the await, so a
        // render that happens meanwhile does not center a second time.
        if (_reveal is { } id && _graph is not null)
        {
            _reveal = null;
            await _graph.RevealAsync(id);
        }
    }

    /// <summary>
    /// The key of a resource, from loads to loads.
    /// </summary>
    public static string IdOf(TopologyResourceView resource)
    {
        ArgumentNullException.ThrowIfNull(resource);
        // The key joins kind, namespace and name with slashes, for example "Pod/default/web-1". A
        // null namespace gives an empty middle part, as in "Node//worker-1".
        return $"{resource.Kind}/{resource.Namespace}/{resource.Name}";
    }

    /// <summary>
    /// The icon catalog name of a resource's <c>Resources/ResourceHealth</c>.
    /// </summary>
    private static string GlyphOf(ResourceHealth health) => health switch
    {
        ResourceHealth.Failing => "status/error",
        ResourceHealth.Warning => "status/warning",
        ResourceHealth.Progressing => "status/info",
        ResourceHealth.Healthy => "status/success",
        _ => "status/info",
    };

    /// <summary>
    /// The icon catalog name of a <c>Analysis/FindingSeverity</c>.
    /// </summary>
    private static string GlyphOf(FindingSeverity severity) => severity switch
    {
        FindingSeverity.Error => "status/error",
        FindingSeverity.Warning => "status/warning",
        _ => "status/info",
    };

    /// <summary>
    /// A <c>Resources/ResourceHealth</c> in words.
    /// </summary>
    private string StateOf(ResourceHealth health) => health switch
    {
        ResourceHealth.Failing => Text["Topology_Failing"],
        ResourceHealth.Warning => Text["Topology_Warning"],
        ResourceHealth.Progressing => Text["Topology_Progressing"],
        ResourceHealth.Healthy => Text["Topology_Healthy"],
        _ => Text["Topology_Neutral"],
    };

    /// <summary>
    /// The recommendations of the resource, from the whole
    /// (<c>Resources/Recommendations</c>).
    /// </summary>
    private IReadOnlyList<RecommendationView> RecommendationsOf(TopologyNodeDetail node)
    {
        var target = node.Target;
        var recommendations = Drawing.Recommendations;
        // Without recommendations loaded, the list is empty, and the recommendations group is not
        // drawn.
        return recommendations is null ? [] :
        [
            .. recommendations.Recommendations.Where(each =>
                each.Kind == target.Kind && each.Namespace == target.Namespace && each.Name == target.Name)
        ];
    }

    /// <summary>
    /// The actions a resource offers, by its kind.
    /// </summary>
    private List<(string Key, string Text)> ActionsOf(TopologyNodeDetail node)
    {
        var actions = new List<(string Key, string Text)>
        {
            (ManifestKey, Text["Topology_OpenManifest"]),
        };
        // Metrics and logs are offered only for kinds that have them, so the buttons and the menu
        // differ from kind to kind. The manifest, the resource's own graph and its history are
        // always offered.
        if (TheKindsOfMetrics.Contains(node.Target.Kind))
        {
            actions.Add((MetricsKey, Text["Topology_OpenMetrics"]));
        }
        if (TheKindsOfLogs.Contains(node.Target.Kind))
        {
            actions.Add((LogKey, Text["Topology_OpenLog"]));
        }
        actions.Add((TopologyKey, Text["Topology_OpenTopology"]));
        actions.Add((TimelineKey, Text["Topology_OpenTimeline"]));
        return actions;
    }

    /// <summary>
    /// The items of a node's menu.
    /// </summary>
    private IReadOnlyList<PopupCell> MenuOf(TopologyNodeDetail node)
    {
        var cells = new List<PopupCell>();
        cells.AddRange(ActionsOf(node).Select(action => new PopupLine { Key = action.Key, Label = action.Text }));
        return cells;
    }

    /// <summary>
    /// Opens one of the detail's actions (<c>OnOpenManifest</c>).
    /// </summary>
    private Task DoAsync(TopologyNodeDetail node, string key) => key switch
    {
        MetricsKey => OnOpenMetrics.InvokeAsync(node.Target),
        LogKey => OnOpenLog.InvokeAsync(node.Target),
        TopologyKey => OnOpenTopology.InvokeAsync(node.Target),
        TimelineKey => OnOpenTimeline.InvokeAsync(node.Target),
        _ => OnOpenManifest.InvokeAsync(node.Target),
    };

    /// <summary>
    /// Opens the manifest of the activated node (<see cref="GraphView.OnActivate"/>).
    /// </summary>
    private Task ActivateAsync(string id)
    {
        var detail = Drawing.DetailOf(id);
        // A node with no detail, for example one no longer in the drawing, does nothing.
        return detail is null ? Task.CompletedTask : DoAsync(detail, ManifestKey);
    }

    /// <summary>
    /// Opens the graph's menu for one node (<see cref="GraphView.OnMenu"/>).
    /// </summary>
    private void OpenMenu(GraphMenuRequest asked)
    {
        _menu = (asked.Id, asked.X, asked.Y);
        // Opening or closing the menu changes nothing ShouldRender compares, so the flag has to
        // force the render.
        _moved = true;
    }

    /// <summary>
    /// Closes the node menu, whatever closed it.
    /// </summary>
    private void CloseMenu()
    {
        _menu = null;
        _moved = true;
    }

    /// <summary>
    /// The node menu's pick.
    /// </summary>
    private Task ChooseInTheMenuAsync(TopologyNodeDetail node, string key)
    {
        // The menu is closed before the action runs, so it is gone even if the action opens
        // something else or fails.
        CloseMenu();
        return DoAsync(node, key);
    }

    /// <summary>
    /// The toolbar menu's pick (each tick of <see cref="Showing"/>).
    /// </summary>
    private Task ChooseToShowAsync(string key)
    {
        // The direction keys are the names of the GraphDirection values, so they parse here. Every
        // other key is an option toggle.
        if (Enum.TryParse(key, out GraphDirection direction))
        {
            // Radio: a direction is picked, it is not turned on.
            return DirectionChanged.InvokeAsync(direction);
        }

        var options = Drawing.Options;
        return OptionsChanged.InvokeAsync(key switch
        {
            "GroupPods" => options with { GroupPods = !options.GroupPods },
            "ShowReplicaSets" => options with { ShowReplicaSets = !options.ShowReplicaSets },
            "ShowConfiguration" => options with { ShowConfiguration = !options.ShowConfiguration },
            "ShowNodes" => options with { ShowNodes = !options.ShowNodes },
            "ShowServiceAccounts" => options with { ShowServiceAccounts = !options.ShowServiceAccounts },
            _ => options with { ShowNetworkPolicies = !options.ShowNetworkPolicies },
        });
    }

    /// <summary>
    /// The toolbar's fit button (<see cref="GraphView.FitAsync"/>).
    /// </summary>
    private Task FitAsync() => _graph?.FitAsync() ?? Task.CompletedTask;

    /// <summary>
    /// A change in the search box: the search is asked for after a pause, or
    /// at once when the box is emptied.
    /// </summary>
    private void Typed(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            // Empty is not a search to mark anything as failed.
            _searched.Set((text, false));
            _search!.NowAsync(_ => Task.FromResult<string?>(null));
            return;
        }

        // The last one marked stays until the place of this is asked for.
        _searched.Set((text, _searched.Value.Invalid));
        _search!.Ask(_ => Task.FromResult<string?>(text));
    }

    /// <summary>
    /// The search box's place (<see cref="Drawing"/>): the node that matches,
    /// which is then asked for (<see cref="SearchChanged"/>) and shown
    /// (<see cref="SelectedChanged"/>); one that has none is marked.
    /// </summary>
    private async Task SearchAsync(string text)
    {
        var found = Drawing.Find(text);
        // Here the invalid mark is set from the same lookup that the reveal uses, not from a
        // second call to Find.
        _searched.Set((text, NotFound(text, found)));
        // Recorded before the parent is told, so the value it sends back is seen as its own and
        // does not reset the box in OnParametersSet. An empty search is handed on as none.
        _given = string.IsNullOrEmpty(text) ? null : text;
        await SearchChanged.InvokeAsync(_given);
        if (found is not null)
        {
            // The node is centered after the render that StateHasChanged asks for. The flag makes
            // ShouldRender let that render through even when the drawing is the same instance.
            _reveal = found;
            _moved = true;
            StateHasChanged();
            await SelectedChanged.InvokeAsync(found);
        }
    }

    /// <summary>
    /// That <paramref name="text"/> has no place in the picture.
    /// </summary>
    private bool NotFound(string text) => NotFound(text, Drawing.Find(text));

    /// <summary>
    /// Nothing is marked while the box is empty or while no topology is loaded yet, since then
    /// there is nothing to match against.
    /// </summary>
    private bool NotFound(string text, string? found) =>
        !string.IsNullOrEmpty(text) && Drawing.Topology is not null && found is null;

    /// <summary>
    /// A new width (<see cref="Splitter.OnResize"/>).
    /// </summary>
    private void Resize(int width)
    {
        _detail = width;
        _moved = true;
    }

    /// <summary>
    /// The width the area actually has, so the splitter's limits fit it.
    /// </summary>
    private void Measure(int area)
    {
        // A zero or negative area, as reported while the panel is hidden or not yet laid out, is
        // ignored, and the last known area stays.
        if (area <= 0)
        {
            return;
        }

        // A measured area below twice the least width is raised to it. For example, 300 becomes
        // 480, so the limits stay at 240 to 240 and never cross.
        var measured = Math.Max(2 * TheLeast, area);
        // Re-renders only when the area really changed, since ShouldRender does not see the area.
        _moved |= measured != _area;
        _area = measured;
    }

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cluster-topology");

        builder.OpenComponent<Toolbar>(2);
        builder.AddComponentParameter(3, "Label", Label);
        builder.AddComponentParameter(4, "Variant", ToolbarVariant.Compact);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)BuildToolbar);
        builder.CloseComponent();

        // A warning shows only when the topology left some resources out. It gives the number
        // shown and the number left out.
        if (Drawing.Topology is { Left: > 0 } topology)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "cluster-topology-cut");
            builder.AddAttribute(8, "data-shown", topology.Nodes.Count);
            builder.AddAttribute(9, "data-left-out", topology.Left);
            builder.OpenComponent<Hint>(10);
            builder.AddComponentParameter(11, "Status", HintStatus.Warning);
            builder.AddComponentParameter(12, "Text", Text["Topology_Cut", topology.Nodes.Count, topology.Left].Value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (Drawing.Gone)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "cluster-topology-gone");
            builder.AddAttribute(15, "data-message", "Topology_Gone");
            builder.OpenComponent<Hint>(16);
            builder.AddComponentParameter(17, "Status", HintStatus.Warning);
            builder.AddComponentParameter(18, "Text", Text["Topology_Gone"].Value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        var graph = Drawing.Graph;
        if (graph is null)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "cluster-topology-loading");
            builder.AddAttribute(21, "aria-busy", "true");
            builder.OpenComponent<Loader>(22);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "cluster-topology-body");
            builder.AddAttribute(25, "style", $"--cluster-topology-detail-width: {DetailShown}px");

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "cluster-topology-graph");
            builder.OpenComponent<GraphView>(28);
            builder.AddComponentParameter(29, "Drawing", graph);
            builder.AddComponentParameter(30, "Selected", Drawing.Selected);
            builder.AddComponentParameter(31, "SelectedChanged", EventCallback.Factory.Create<string>(this, SelectedChanged));
            builder.AddComponentParameter(32, "OnActivate", EventCallback.Factory.Create<string>(this, ActivateAsync));
            builder.AddComponentParameter(33, "OnMenu", EventCallback.Factory.Create<GraphMenuRequest>(this, OpenMenu));
            builder.AddComponentParameter(34, "Label", Label);
            builder.AddComponentParameter(35, "Empty", (RenderFragment)(empty =>
            {
                // A drawing whose source is gone already shows its own warning above, so the empty
                // hint is not drawn a second time.
                if (!Drawing.Gone)
                {
                    empty.OpenComponent<Hint>(36);
                    empty.AddComponentParameter(37, "data-message", "Topology_Empty");
                    empty.AddComponentParameter(38, "Text", Text["Topology_Empty"].Value);
                    empty.CloseComponent();
                }
            }));
            builder.AddComponentReferenceCapture(39, view => _graph = (GraphView)view);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<Splitter>(40);
            builder.AddComponentParameter(41, "Orientation", SplitterOrientation.Vertical);
            builder.AddComponentParameter(42, "Side", SplitterSide.End);
            builder.AddComponentParameter(43, "Size", DetailShown);
            builder.AddComponentParameter(44, "Limits", Limits);
            builder.AddComponentParameter(45, "Controls", TheDetail);
            builder.AddComponentParameter(46, "Variable", "--cluster-topology-detail-width");
            builder.AddComponentParameter(47, "Label", Text["Topology_Resize"].Value);
            builder.AddComponentParameter(48, "OnResize", EventCallback.Factory.Create<int>(this, Resize));
            builder.AddComponentParameter(49, "OnAreaResize", EventCallback.Factory.Create<int>(this, Measure));
            builder.CloseComponent();

            builder.OpenElement(50, "section");
            builder.AddAttribute(51, "id", TheDetail);
            builder.AddAttribute(52, "class", TheDetail);
            builder.AddAttribute(53, "aria-label", Text["Topology_Detail"].Value);
            var detail = Drawing.DetailOf(Drawing.Selected);
            if (detail is not null)
            {
                builder.OpenRegion(54);
                BuildDetail(builder, detail);
                builder.CloseRegion();
            }
            else
            {
                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "cluster-topology-choose");
                builder.OpenComponent<Hint>(57);
                builder.AddComponentParameter(58, "Text", Text["Topology_Choose"].Value);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();

        // The menu is drawn outside the body, so it can sit over both panes. It is dropped if its
        // node is no longer in the drawing, while the menu state itself stays set.
        if (_menu is { } menu && Drawing.DetailOf(menu.Id) is { } chosen)
        {
            builder.OpenComponent<Popup>(59);
            builder.AddComponentParameter(60, "Cells", MenuOf(chosen));
            builder.AddComponentParameter(61, "Label", Text["Topology_Menu"].Value);
            builder.AddComponentParameter(62, "Origin", PopupOrigin.At(menu.X, menu.Y));
            // Captures the node the menu was opened on, so the pick acts on that node even if the
            // selection changes.
            builder.AddComponentParameter(63, "OnChoose", EventCallback.Factory.Create<string>(this, key => ChooseInTheMenuAsync(chosen, key)));
            builder.AddComponentParameter(64, "OnClose", EventCallback.Factory.Create(this, CloseMenu));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// The toolbar's buttons, its menu and the search box.
    /// </summary>
    private void BuildToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ToolbarButton>(0);
        builder.AddComponentParameter(1, "data-action", "refresh");
        builder.AddComponentParameter(2, "Icon", "general/refresh");
        builder.AddComponentParameter(3, "Label", Text["Topology_Refresh"].Value);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create(this, OnRefresh));
        builder.CloseComponent();

        builder.OpenComponent<ToolbarButton>(5);
        builder.AddComponentParameter(6, "data-action", "fit");
        builder.AddComponentParameter(7, "Label", Text["Topology_Fit"].Value);
        builder.AddComponentParameter(8, "ShowsLabel", true);
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create(this, FitAsync));
        builder.CloseComponent();

        builder.OpenComponent<ToolbarSeparator>(10);
        builder.CloseComponent();

        var (shown, cells) = Showing;
        builder.OpenComponent<ToolbarMenu>(11);
        builder.AddComponentParameter(12, "Label", Text["Topology_Show"].Value);
        builder.AddComponentParameter(13, "Text", shown);
        builder.AddComponentParameter(14, "Cells", cells);
        builder.AddComponentParameter(15, "OnChoose", EventCallback.Factory.Create<string>(this, ChooseToShowAsync));
        builder.CloseComponent();

        builder.OpenComponent<ToolbarSeparator>(16);
        builder.CloseComponent();

        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "cluster-topology-search");
        builder.OpenComponent<ObservedRegion<(string Text, bool Invalid)>>(19);
        builder.AddComponentParameter(20, "State", _searched);
        builder.AddComponentParameter(21, "Delay", TimeSpan.Zero);
        builder.AddComponentParameter(22, "ChildContent", _field);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// The details of the selected resource: its facts, usage,
    /// recommendations, actions and findings.
    /// </summary>
    private void BuildDetail(RenderTreeBuilder builder, TopologyNodeDetail detail)
    {
        var node = detail.Node;

        builder.OpenElement(0, "h3");
        builder.AddAttribute(1, "class", "cluster-topology-detail-name");
        builder.AddContent(2, detail.Label);
        builder.CloseElement();

        builder.OpenComponent<DialogGroup>(3);
        builder.AddComponentParameter(4, "Title", Text["Topology_Resource"].Value);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(facts =>
        {
            facts.OpenElement(6, "dl");
            facts.AddAttribute(7, "class", "cluster-topology-facts");

            facts.OpenElement(8, "dt");
            facts.AddContent(9, Text["Topology_Kind"].Value);
            facts.CloseElement();
            facts.OpenElement(10, "dd");
            facts.AddContent(11, detail.Caption);
            facts.CloseElement();

            if (node.Resource.Namespace is { } ns)
            {
                facts.OpenElement(12, "dt");
                facts.AddContent(13, Text["Topology_Namespace"].Value);
                facts.CloseElement();
                facts.OpenElement(14, "dd");
                facts.AddContent(15, ns);
                facts.CloseElement();
            }

            facts.OpenElement(16, "dt");
            facts.AddContent(17, Text["Topology_Name"].Value);
            facts.CloseElement();
            facts.OpenElement(18, "dd");
            facts.AddContent(19, detail.Label);
            facts.CloseElement();

            facts.OpenElement(20, "dt");
            facts.AddContent(21, Text["Topology_State"].Value);
            facts.CloseElement();
            facts.OpenElement(22, "dd");
            facts.OpenElement(23, "span");
            facts.AddAttribute(24, "class", "cluster-topology-state");
            facts.OpenComponent<Icon>(25);
            facts.AddComponentParameter(26, "Name", GlyphOf(node.Health));
            facts.CloseComponent();
            facts.AddContent(27, StateOf(node.Health));
            facts.CloseElement();
            facts.CloseElement();

            facts.CloseElement();
        }));
        builder.CloseComponent();

        if (detail.Usage is { } usage)
        {
            builder.OpenComponent<DialogGroup>(28);
            builder.AddComponentParameter(29, "Title", Text["Topology_Usage"].Value);
            builder.AddComponentParameter(30, "ChildContent", (RenderFragment)(group =>
            {
                group.OpenElement(31, "p");
                group.AddAttribute(32, "class", "cluster-topology-usage");
                group.AddContent(33, usage);
                group.CloseElement();
            }));
            builder.CloseComponent();
        }

        var recommendations = RecommendationsOf(detail);
        if (recommendations is { Count: > 0 })
        {
            builder.OpenComponent<DialogGroup>(34);
            builder.AddComponentParameter(35, "Title", Text["Topology_Recommendation"].Value);
            builder.AddComponentParameter(36, "ChildContent", (RenderFragment)(group =>
            {
                foreach (var recommendation in recommendations)
                {
                    group.OpenElement(37, "section");
                    // Each recommendation is keyed by its container, so that entries keep their
                    // place when the list changes. Two entries with the same container would share
                    // a key.
                    group.SetKey(recommendation.Container);
                    group.AddAttribute(38, "class", "cluster-topology-recommendation");
                    group.AddAttribute(39, "aria-label", recommendation.Container);
                    group.OpenElement(40, "h4");
                    group.AddAttribute(41, "class", "cluster-topology-recommendation-title");
                    group.AddContent(42, recommendation.Container);
                    group.CloseElement();
                    group.OpenComponent<RecommendationTable>(43);
                    group.AddComponentParameter(44, "Recommendation", recommendation);
                    group.CloseComponent();
                    group.CloseElement();
                }
            }));
            builder.CloseComponent();
        }

        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "cluster-topology-actions");
        foreach (var (key, text) in ActionsOf(detail))
        {
            builder.OpenComponent<Button>(47);
            // Keyed by action so that each button stays with its action when the metrics or logs
            // buttons come and go between kinds.
            builder.SetKey(key);
            builder.AddComponentParameter(48, "data-action", key);
            builder.AddComponentParameter(49, "Label", text);
            builder.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create(this, () => DoAsync(detail, key)));
            builder.CloseComponent();
        }
        builder.CloseElement();

        var findings = detail.Findings;
        if (findings is { Count: > 0 })
        {
            builder.OpenComponent<DialogGroup>(51);
            builder.AddComponentParameter(52, "Title", Text["Topology_Findings", findings.Count].Value);
            builder.AddComponentParameter(53, "ChildContent", (RenderFragment)(group =>
            {
                group.OpenElement(54, "ul");
                group.AddAttribute(55, "class", "cluster-topology-findings");
                foreach (var (finding, text) in findings)
                {
                    group.OpenElement(56, "li");
                    group.AddAttribute(57, "class", "cluster-topology-finding");
                    group.OpenComponent<Icon>(58);
                    group.AddComponentParameter(59, "Name", GlyphOf(finding.Severity));
                    group.CloseComponent();
                    group.OpenComponent<Link>(60);
                    group.AddComponentParameter(61, "Label", text);
                    group.AddComponentParameter(62, "OnClick", EventCallback.Factory.Create(this, () => OnFinding.InvokeAsync(finding)));
                    group.CloseComponent();
                    group.CloseElement();
                }
                group.CloseElement();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// The search field for what was searched and whether it matched nothing.
    /// </summary>
    private RenderFragment FieldOf((string Text, bool Invalid) searched) => builder =>
    {
        builder.OpenComponent<SearchField>(0);
        builder.AddComponentParameter(1, "Variant", SearchFieldVariant.Toolbar);
        builder.AddComponentParameter(2, "Label", Text["Topology_Find"].Value);
        builder.AddComponentParameter(3, "Placeholder", Text["Topology_Find"].Value);
        builder.AddComponentParameter(4, "Value", searched.Text);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, Typed));
        builder.AddComponentParameter(6, "Invalid", searched.Invalid);
        builder.CloseComponent();
    };

    /// <inheritdoc/>
    public void Dispose()
    {
        // Stops a search that is still waiting, so that it does not run after the component is
        // gone.
        _search?.Dispose();
    }
}
