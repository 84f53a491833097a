/*
 * Composes a sample window out of toolkit pieces around a fixed list of four resources, keeping
 * every piece's state in fields on this component. Each child gets its current value as a
 * parameter and hands changes back through an EventCallback bound to this component, which writes
 * the field so Blazor re-renders the window with the new value. Static members build the rows, the
 * table and the namespace options once per type. Instance state covers the tree, tabs, selection,
 * filter and namespace. The installed version is read asynchronously after initialisation and the
 * read is cancelled when the window is disposed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Tables;
using Jalronor.Sdk.Ui.Components.Tabs;
using Jalronor.Sdk.Ui.Components.Trees;
using Jalronor.Sdk.Ui.Primitives.Navigation;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Ui.Components.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Screens.Components;

/// <summary>
/// The composed window: a header toolbar with the namespace choice and the settings menu, a stripe beside
/// a resource tree, an editor tab row over a resource table, and the status bar under it.
/// </summary>
/// <remarks>
/// Each piece is rented, and the one that is ours here is <see cref="ResourceTable"/>, the grid in the
/// shape of the window's own rows.
/// </remarks>
public class WindowSample : ComponentBase, IDisposable
{
    /// <summary>The scope the window's isolated styles are matched against.</summary>
    private const string CssScope = "b-9100f34uge";

    /// <summary>The clock the window's ages are read against — fixed, because two runs of one are the same.</summary>
    private static readonly DateTimeOffset Created = new(2026, 9, 1, 0, 0, 0, TimeSpan.Zero);

    /// <summary>The namespaces the choice offers, and so the ones its status-bar widget does.</summary>
    private static IReadOnlyList<string> Namespaces { get; } = ["default", "kube-public", "kube-system"];

    /// <summary>
    /// Each option uses the namespace string as both its key and its label, so the key the choice
    /// reports back can be stored in _namespace as is.
    /// </summary>
    private static IReadOnlyList<HeaderChoiceOption> NamespaceOptions { get; } = Namespaces
        .Select(space => new HeaderChoiceOption { Key = space, Label = space })
        .ToList();

    /// <summary>The resources the window is the resources <em>of</em>.</summary>
    private static IReadOnlyList<ResourceSummaryView> Rows { get; } =
    [
        Row("coredns-5f7d8-abcde", "kube-system", ResourceHealth.Healthy, "Running 1/1", AgeUnit.Days, 26),
        Row("metrics-server-6d94-ghijk", "kube-system", ResourceHealth.Failing, "CrashLoopBackOff", AgeUnit.Hours, 3),
        Row("web-7d4b9-x2x8k", "default", ResourceHealth.Progressing, "Running 1/2", AgeUnit.Minutes, 12),
        Row("kubernetes", "default", ResourceHealth.Unknown, "ClusterIP", AgeUnit.Years, 1)
    ];

    /// <summary>
    /// The table the window draws — <em>built once</em>, so the grid is handed the same rows on every
    /// render of the window instead of a fresh list each time.
    /// </summary>
    private static TableRows<ResourceRowView> Laid { get; } = TableRows<ResourceRowView>.Of(Rows.Select(item => new ResourceRowView { Item = item }), row => row.Key);

    /// <summary>
    /// Cancelled and disposed in Dispose, which stops a version read still pending when the window
    /// goes away.
    /// </summary>
    private readonly CancellationTokenSource _gone = new();
    /// <summary>
    /// The order matters, because CloseTab picks the neighbour by position in this list.
    /// </summary>
    private readonly List<string> _tabs = ["pods", "deployments", "services"];
    /// <summary>
    /// A fresh Guid per instance prefixes every status-bar key, so the entry keys of two windows
    /// never match, including the key the namespace popup is placed beside.
    /// </summary>
    private readonly string _statusBar = $"window-sample-status-{Guid.NewGuid():N}";

    /// <summary>What is in scope — an <em>option</em>, or nothing, because all is a real answer.</summary>
    private string? _namespace = "default";

    /// <summary>The tabs, built once for the list they are over.</summary>
    private List<EditorTabItem> _tabItems;

    /// <summary>
    /// Whether the tool window with the tree is drawn; the stripe button flips it.
    /// </summary>
    private bool _open = true;
    /// <summary>
    /// Empty only until OnInitialized calls Expand, which runs before the first render.
    /// </summary>
    private TreeRows _treeRows = TreeRows.Empty;
    /// <summary>
    /// Tree selection and the active tab start on the same key but are separate fields, and neither
    /// changes the other.
    /// </summary>
    private string _treeSelected = "pods";
    private string _tab = "pods";
    /// <summary>
    /// The filter text is owned here: the table receives it and reports edits through
    /// FilterChanged.
    /// </summary>
    private string _filter = string.Empty;
    /// <summary>
    /// A field initializer can call SelectionOf because static members such as Laid are ready
    /// before any instance exists; the key must match one that Laid produced from a row's Key.
    /// </summary>
    private ResourceSelection _row = SelectionOf("default/web-7d4b9-x2x8k");

    [Inject] private Jalronor.Sdk.Desktop.Ui.Components.Updates.VersionRunning Version { get; set; } = null!;
    [Inject] private IStringLocalizer<App> AppText { get; set; } = null!;
    /// <summary>
    /// Read from the localizer on every render rather than stored.
    /// </summary>
    private string ProductName => AppText["App_ProductName"];

    /// <summary>The version the settings menu shows, once it has been read.</summary>
    private string? _version;

    /// <summary>
    /// Starts with only the "workloads" folder open, so pods and deployments are visible while
    /// "network" stays collapsed.
    /// </summary>
    protected override void OnInitialized() => Expand(Keys("workloads"));

    protected override async Task OnInitializedAsync()
    {
        // Disposing the window cancels _gone, so a read still in flight throws
        // OperationCanceledException; swallowing it leaves _version null and the menu without a
        // version.
        try { _version = await Version.ReadAsync(_gone.Token); }
        catch (OperationCanceledException) { }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site so Blazor's diff can match frames between
        // renders, which is why they keep climbing through the nested fragments below.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "window-sample-frame");
        // A value-less attribute carrying the scope name, which is what the isolated stylesheet's
        // selectors match on.
        builder.AddAttribute(2, CssScope);

        builder.OpenComponent<MainToolbar>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<HeaderChoice>(5);
            toolbar.AddComponentParameter(6, "Title", Text["Components_Namespaces"].Value);
            toolbar.AddComponentParameter(7, "Options", NamespaceOptions);
            toolbar.AddComponentParameter(8, "Selected", _namespace);
            toolbar.AddComponentParameter(9, "NoneLabel", Text["Components_StatusBar_All"].Value);
            // The header choice and the status-bar popup both write _namespace, so each shows the
            // other's pick on the next render; null means all namespaces.
            toolbar.AddComponentParameter(10, "SelectedChanged", EventCallback.Factory.Create<string?>(this, space => _namespace = space));
            toolbar.CloseComponent();
        }));
        builder.AddAttribute(11, "End", (RenderFragment)(end =>
        {
            end.OpenComponent<SettingsMenu>(12);
            end.AddComponentParameter(13, "InHeader", true);
            end.AddComponentParameter(14, "Product", ProductName);
            end.AddComponentParameter(15, "Logo", "_content/ZenvoMex.Ui/brand/telnerix.png");
            end.AddComponentParameter(16, "Version", _version);
            end.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "window-sample-body");
        builder.AddAttribute(19, CssScope);

        builder.OpenComponent<VerticalStripe>(20);
        builder.AddComponentParameter(21, "Label", Text["Components_Stripe"].Value);
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(stripe =>
        {
            stripe.OpenComponent<StripeButton>(23);
            stripe.AddComponentParameter(24, "Icon", "toolwindow/project");
            stripe.AddComponentParameter(25, "Label", Text["Components_Stripe_Resources"].Value);
            stripe.AddComponentParameter(26, "Selected", _open);
            // Toggles _open; the next render then adds or drops the whole tool window below.
            stripe.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create(this, () => { _open = !_open; }));
            stripe.CloseComponent();
        }));
        builder.CloseComponent();

        if (_open)
        {
            builder.OpenComponent<ToolWindow>(28);
            builder.AddComponentParameter(29, "Title", Text["Components_Stripe_Resources"].Value);
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(window =>
            {
                window.OpenComponent<Tree>(31);
                window.AddComponentParameter(32, "Rows", _treeRows);
                window.AddComponentParameter(33, "Label", Text["Components_Stripe_Resources"].Value);
                // The tree hands back its full expanded set, and Expand rebuilds _treeRows from
                // it.
                window.AddComponentParameter(34, "ExpandedChanged", EventCallback.Factory.Create<IReadOnlySet<string>>(this, Expand));
                window.AddComponentParameter(35, "Selected", _treeSelected);
                window.AddComponentParameter(36, "SelectedChanged", EventCallback.Factory.Create<string>(this, key => _treeSelected = key));
                window.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "window-sample-editor");
        builder.AddAttribute(39, CssScope);

        builder.OpenComponent<EditorTabs>(40);
        builder.AddComponentParameter(41, "Label", Text["Components_EditorTabs"].Value);
        builder.AddComponentParameter(42, "Tabs", EditorTabItems);
        builder.AddComponentParameter(43, "Selected", _tab);
        builder.AddComponentParameter(44, "SelectedChanged", EventCallback.Factory.Create<string>(this, key => _tab = key));
        // The tab strip only reports the close; CloseTab changes the list and moves the active
        // tab.
        builder.AddComponentParameter(45, "OnClose", EventCallback.Factory.Create<string>(this, CloseTab));
        builder.CloseComponent();

        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "window-sample-table");
        builder.AddAttribute(48, CssScope);

        builder.OpenComponent<ResourceTable>(49);
        // Laid is static, so the grid gets the same instance on every render, and Total is simply
        // its row count.
        builder.AddComponentParameter(50, "Rows", Laid);
        builder.AddComponentParameter(51, "Total", Laid.Count);
        builder.AddComponentParameter(52, "Label", Text["Components_Tree_Pods"].Value);
        builder.AddComponentParameter(53, "ShowNamespace", true);
        builder.AddComponentParameter(54, "EmptyText", Text["Components_Table_Empty"]);
        builder.AddComponentParameter(55, "Filter", _filter);
        builder.AddComponentParameter(56, "FilterChanged", EventCallback.Factory.Create<string>(this, filter => _filter = filter));
        builder.AddComponentParameter(57, "Selection", _row);
        builder.AddComponentParameter(58, "SelectionChanged", EventCallback.Factory.Create<ResourceSelection>(this, row => _row = row));
        builder.CloseComponent();

        // Closes the table, editor and body divs, in that order, so the status bar sits directly
        // inside the frame.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<StatusBar>(59);
        builder.AddComponentParameter(60, "Breadcrumb", StatusBarLevels);
        builder.AddComponentParameter(61, "Label", Text["Components_StatusBar"].Value);
        builder.AddComponentParameter(62, "Widgets", StatusBarWidgets);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Built anew on each access, so the labels reflect the localizer at the time Expand runs.
    /// </summary>
    private IReadOnlyList<TreeItem> TreeItems => [
        new TreeItem {
            // The child keys match the tab keys and _treeSelected's starting value.
            Key = "workloads", Label = Text["Components_Tree_Workloads"], Icon = "nodes/folder",
            Children =
            [
                new TreeItem { Key = "pods", Label = Text["Components_Tree_Pods"] },
                new TreeItem { Key = "deployments", Label = Text["Components_Tree_Deployments"] }
            ]
        },
        new TreeItem {
            Key = "network", Label = Text["Components_Tree_Network"], Icon = "nodes/folder",
            Children = [new TreeItem { Key = "services", Label = Text["Components_Tree_Services"] }]
        }
    ];

    /// <summary>One resource, its age set against the oldest thing on the screen.</summary>
    private static ResourceSummaryView Row(string name, string space, ResourceHealth health, string status, AgeUnit unit, int age) => new()
    {
        Name = name,
        Namespace = space,
        CreatedAt = Created,
        Age = new ResourceAgeView { Value = age, Unit = unit },
        Health = health,
        StatusText = status
    };

    /// <summary>
    /// Ordinal comparison, so keys match only with exact case.
    /// </summary>
    private static HashSet<string> Keys(params string[] keys) => new(keys, StringComparer.Ordinal);

    /// <summary>The row a key names — read off the window's own list.</summary>
    private static ResourceSelection SelectionOf(string key)
    {
        // Looks up the key's index in the shared table and pairs the selection with that same
        // table, so the index refers to the rows the grid draws.
        var laid = Laid;
        return new ResourceSelection
        {
            Selected = RowSelection.Of(laid.IndexOf(key)),
            Among = laid
        };
    }

    /// <summary>The tree the expand state builds, rebuilt when that state changes.</summary>
    private void Expand(IReadOnlySet<string> expanded) =>
        _treeRows = TreeRows.Of(TreeItems, expanded);

    /// <summary>
    /// Rebuilt each render so the namespace entry shows the current choice, or the "all" label when
    /// _namespace is null.
    /// </summary>
    private IReadOnlyList<StatusBarEntry> StatusBarLevels =>
    [
        new StatusBarEntry { Key = _statusBar + "-context", Text = "kind-dev" },
        new StatusBarEntry { Key = TheNamespace, Text = _namespace ?? Text["Components_StatusBar_All"], Popup = NamespacesOnTheStatusBar }
    ];

    /// <summary>
    /// Rebuilt on every render, like the breadcrumb.
    /// </summary>
    private IReadOnlyList<StatusBarEntry> StatusBarWidgets =>
    [
        new StatusBarEntry { Key = _statusBar + "-version", Text = Text["Components_StatusBar_Version"] }
    ];

    /// <summary>
    /// Serves as the namespace entry's key and as the anchor the popup opens beside, so both must
    /// stay the same string.
    /// </summary>
    private string TheNamespace => _statusBar + "-namespace";

    /// <summary>The choice, opened from its own widget on the status bar.</summary>
    private RenderFragment<EventCallback> NamespacesOnTheStatusBar => close => builder =>
    {
        // This fragment writes into its own builder, so its sequence numbers restart at 0.
        builder.OpenComponent<HeaderChoicePopup>(0);
        builder.AddComponentParameter(1, nameof(HeaderChoicePopup.Origin), PopupOrigin.Beside(TheNamespace));
        builder.AddComponentParameter(2, nameof(HeaderChoicePopup.Title), Text["Components_Namespaces"].Value);
        builder.AddComponentParameter(3, nameof(HeaderChoicePopup.Options), NamespaceOptions);
        builder.AddComponentParameter(4, nameof(HeaderChoicePopup.Selected), _namespace);
        builder.AddComponentParameter(5, nameof(HeaderChoicePopup.NoneLabel), Text["Components_StatusBar_All"].Value);
        builder.AddComponentParameter(6, nameof(HeaderChoicePopup.SelectedChanged), EventCallback.Factory.Create<string?>(this, space => _namespace = space));
        // Wraps the close callback the status bar passes in, so the popup can dismiss itself.
        builder.AddComponentParameter(7, nameof(HeaderChoicePopup.OnClose), EventCallback.Factory.Create(this, close));
        builder.CloseComponent();
    };

    /// <summary>
    /// Source of every label on the screen except the product name.
    /// </summary>
    [Inject] private IStringLocalizer<ComponentsScreen> Text { get; set; } = null!;

    /// <summary>
    /// Cancel comes before Dispose so a pending version read sees the cancellation.
    /// </summary>
    public void Dispose()
    {
        _gone.Cancel();
        _gone.Dispose();
    }

    /// <summary>
    /// Any key other than "pods" or "deployments" is labelled as services.
    /// </summary>
    private string TabLabel(string tab) => tab switch
    {
        "pods" => Text["Components_Tree_Pods"],
        "deployments" => Text["Components_Tree_Deployments"],
        _ => Text["Components_Tree_Services"]
    };

    /// <summary>The tabs — built once for the list they are over.</summary>
    private IReadOnlyList<EditorTabItem> EditorTabItems
    {
        // The cache is kept while the tab count is unchanged: with three tabs, closing one leaves
        // two, so the count no longer matches and the list is rebuilt.
        get
        {
            var cached = _tabItems;
            if (cached is not null && cached.Count == _tabs.Count)
            {
                return cached;
            }

            var built = new List<EditorTabItem>(_tabs.Count);
            foreach (var tab in _tabs)
            {
                built.Add(new EditorTabItem { Key = tab, Label = TabLabel(tab) });
            }

            return _tabItems = built;
        }
    }

    /// <summary>Closing the active tab moves the activation to a neighbour; the primitive stays pure.</summary>
    private void CloseTab(string tab)
    {
        // The index is taken before removal so the neighbour can be found. Example: closing the
        // active "deployments" at index 1 leaves [pods, services] and activates _tabs[0], "pods".
        // Closing the active "pods" at index 0 uses Max(-1, 0) and activates "deployments".
        // Closing the last tab sets _tab to null. Closing a tab that isn't active leaves _tab
        // unchanged.
        var index = _tabs.IndexOf(tab);
        _tabs.Remove(tab);
        if (_tab == tab)
        {
            _tab = _tabs.Count == 0 ? null : _tabs[Math.Max(index - 1, 0)];
        }
    }
}
