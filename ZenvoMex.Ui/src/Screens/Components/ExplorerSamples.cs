/*
 * Renders a gallery of the resource explorer's components, each inside a region bound to an
 * ObservedState that holds a snapshot of the mutable fields its sample reads. BuildRenderTree lays
 * the regions out in groups. Each sample method draws its component straight from the instance's
 * fields and wires the component's callbacks to lambdas that write those fields back.
 * ShowTheSamples copies the fields into the observed states, and OnInitialized seeds the code text
 * and the expanded tree before calling it once. The manifest samples get validation, documentation
 * and completion handlers that recognise one fixed text and a few keys, and every table shares one
 * fixed set of six rows.
 */
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Jalronor.Sdk.Ui.Primitives.Navigation;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Ui.Components.Editor;
using ZenvoMex.Ui.Components.Tables;
using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Ui.Components.Editor;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Tabs;
using Jalronor.Sdk.Ui.Components.Tables;
using Jalronor.Sdk.Ui.Components.Trees;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Screens.Components;

/// <summary>
/// Samples of the resources explorer's parts: the collapsible <c>ToolWindow</c> beside its
/// splitter, the <c>FloatingToolWindow</c>, the <c>EditorTabs</c>, the <c>CodeEditor</c>,
/// the <c>ManifestEditor</c> in its states, and the resource table in its states.
/// </summary>
public class ExplorerSamples : SamplesOfThePage
{
    /// <summary>
    /// Each ObservedState here receives, in ShowTheSamples, a tuple of exactly the mutable fields
    /// its sample reads, so the tuple and the sample must list the same fields.
    /// </summary>
    private readonly ObservedState<(bool Open, int Width, ToolWindowLimits Room, TreeRows Tree, string Selected)> _toolWindowShown = new();
    private readonly ObservedState<(ToolWindowBounds Bounds, AreaSize? Room)> _floatingShown = new();
    private readonly ObservedState<(string Tab, int Tabs, bool Inspecting)> _tabsShown = new();
    private readonly ObservedState<string> _codeShown = new();
    private readonly ObservedState<(string? Edited, bool Reloading)> _readShown = new();
    private readonly ObservedState<string?> _problemsShown = new();
    private readonly ObservedState<(string Filter, TableRows<ResourceRowView> Rows, ResourceSelection Row)> _rowsShown = new();
    private readonly ObservedState<ResourceSelection> _severalShown = new();
    /// <summary>
    /// Nothing in this class ever sets _still, so the three regions bound to it draw samples that
    /// read only static and localized values.
    /// </summary>
    private readonly ObservedState<bool> _still = new();
    /// <summary>
    /// The open editor tabs in order. CloseTab only ever removes from this list, so every change to
    /// it changes its count, and that is what lets EditorTabItems key its cache on the count.
    /// </summary>
    private readonly List<string> _tabs = ["pods", "deployments", "services", "web"];
    /// <summary>
    /// Flipped by each reload click in the read sample; it drives both Loading and Slow there.
    /// </summary>
    private bool _reloading;
    /// <summary>
    /// Null while the read sample shows the localized sample text untouched. Editing sets it and
    /// apply resets it to null, and while it is non-null the web tab is marked modified.
    /// </summary>
    private string? _edited;
    /// <summary>
    /// Stays null until the problems sample is first edited, so it starts on the exact localized
    /// text that SampleProblemsAsync matches.
    /// </summary>
    private string? _withProblems;
    /// <summary>
    /// Empty until OnInitialized loads the localized sample into it.
    /// </summary>
    private string _code = string.Empty;
    /// <summary>
    /// The selected tab's key; CloseTab sets it to null once every tab is gone.
    /// </summary>
    private string? _tab = "pods";

    /// <summary>
    /// The localized screen's words.
    /// </summary>
    [Inject]
    private IStringLocalizer<ComponentsScreen> Text { get; set; } = null!;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Region uses four sequence numbers (the component and its three parameters), hence the
        // steps of four. The numbers must stay fixed at each call site so the renderer can match
        // frames across renders.
        Region(builder, 0, _toolWindowShown, _ => ToolWindowSample);
        Region(builder, 4, _floatingShown, _ => FloatingSample);
        Region(builder, 8, _tabsShown, _ => TabsSample);
        Region(builder, 12, _codeShown, _ => CodeSample);

        builder.OpenElement(16, "section");
        builder.AddAttribute(17, "class", "components-group");
        builder.AddAttribute(18, "data-manifest-editor");
        // GroupTitle takes three numbers (19 to 21), so the div continues at 22.
        GroupTitle(builder, 19, "Components_Manifest");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "components-tables");
        Region(builder, 24, _readShown, _ => ReadSample);
        // The regions at 28 and 36 both watch _still, which never changes, so their contents only
        // appear with the rest of the page.
        Region(builder, 28, _still, _ => ManifestStatesSample);
        Region(builder, 32, _problemsShown, _ => ProblemsSample);
        Region(builder, 36, _still, _ => ManifestLoadingSample);
        builder.CloseElement();
        builder.CloseElement();

        // The second group starts at 40, past the last Region's 36 to 39.
        builder.OpenElement(40, "section");
        builder.AddAttribute(41, "class", "components-group");
        GroupTitle(builder, 42, "Components_Table");
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "components-tables");
        Region(builder, 47, _rowsShown, _ => RowsSample);
        Region(builder, 51, _severalShown, _ => SeveralSample);
        Region(builder, 55, _still, _ => TableStatesSample);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// A region that shows its content as the state it observes last held it, at once.
    /// </summary>
    private static void Region<T>(RenderTreeBuilder builder, int sequence, ObservedState<T> state, RenderFragment<T> shown)
    {
        // The region is handed a zero Delay, and each call site gives it a ChildContent that
        // ignores the observed value; the sample reads the fields itself.
        builder.OpenComponent<ObservedRegion<T>>(sequence);
        builder.AddComponentParameter(sequence + 1, "State", state);
        builder.AddComponentParameter(sequence + 2, "Delay", TimeSpan.Zero);
        builder.AddComponentParameter(sequence + 3, "ChildContent", shown);
        builder.CloseComponent();
    }

    /// <summary>
    /// A group's heading, in the screen's words.
    /// </summary>
    private void GroupTitle(RenderTreeBuilder builder, int sequence, string key)
    {
        builder.OpenElement(sequence, "h3");
        builder.AddAttribute(sequence + 1, "class", "components-group-title");
        // The cast turns the LocalizedString into its text.
        builder.AddContent(sequence + 2, (string)Text[key]);
        builder.CloseElement();
    }

    /// <summary>
    /// Draws a stripe button that opens and closes the tool window, the window with a tree while it
    /// is open, then a splitter and an empty editor area. The open flag, width, limits, expansion
    /// and selection all travel out and back in through fields.
    /// </summary>
    private void ToolWindowSample(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "components-group");
        builder.AddAttribute(2, "data-tool-window");
        GroupTitle(builder, 3, "Components_ToolWindow");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "components-explorer");
        builder.OpenComponent<VerticalStripe>(8);
        builder.AddComponentParameter(9, "Label", (string)Text["Components_Stripe"]);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(stripe =>
        {
            stripe.OpenComponent<StripeButton>(0);
            stripe.AddComponentParameter(1, "Icon", "toolwindow/project");
            stripe.AddComponentParameter(2, "Label", (string)Text["Components_Stripe_Resources"]);
            // The stripe button shows as selected exactly while the window is open, and each click
            // flips that state.
            stripe.AddComponentParameter(3, "Selected", _toolWindowOpen);
            stripe.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create(this, () => _toolWindowOpen = !_toolWindowOpen));
            stripe.CloseComponent();
        }));
        builder.CloseComponent();
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "components-explorer-area");
        // The window leaves the render tree when it is closed, but the splitter after it stays and
        // is only hidden.
        if (_toolWindowOpen)
        {
            builder.OpenComponent<ToolWindow>(13);
            builder.AddComponentParameter(14, "Id", _toolWindowId);
            // The window and the splitter both get ToolWindowWidth, the clamped width, so they
            // draw at the same size.
            builder.AddComponentParameter(15, "Size", ToolWindowWidth);
            builder.AddComponentParameter(16, "Title", (string)Text["Components_Stripe_Resources"]);
            builder.AddAttribute(17, "Actions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<ToolbarButton>(0);
                actions.AddComponentParameter(1, "Icon", "general/collapseAll");
                actions.AddComponentParameter(2, "Label", (string)Text["Components_Tree_CollapseAll"]);
                actions.AddComponentParameter(3, "TooltipPlacement", TooltipPlacement.BelowEnd);
                // Keys() with no arguments is an empty set, so every node collapses.
                actions.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create(this, () => Expand(Keys())));
                actions.CloseComponent();
            }));
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<Tree>(0);
                content.AddComponentParameter(1, "Rows", _treeRows);
                content.AddComponentParameter(2, "Label", (string)Text["Components_Stripe_Resources"]);
                // The tree reports its whole expanded set, and Expand lays the rows out again from
                // that set.
                content.AddComponentParameter(3, "ExpandedChanged", EventCallback.Factory.Create<IReadOnlySet<string>>(this, Expand));
                content.AddComponentParameter(4, "Selected", _treeSelected);
                content.AddComponentParameter(5, "SelectedChanged", EventCallback.Factory.Create<string>(this, value => _treeSelected = value));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
        builder.OpenComponent<Splitter>(19);
        builder.AddComponentParameter(20, "Orientation", SplitterOrientation.Vertical);
        builder.AddComponentParameter(21, "Side", SplitterSide.Start);
        builder.AddComponentParameter(22, "Hidden", !_toolWindowOpen);
        builder.AddComponentParameter(23, "Size", ToolWindowWidth);
        builder.AddComponentParameter(24, "Limits", SplitterLimits);
        // Controls carries the window's id, which is unique per instance, so the splitter names
        // this window even when the screen is shown twice.
        builder.AddComponentParameter(25, "Controls", _toolWindowId);
        builder.AddComponentParameter(26, "Variable", "--tool-window-size");
        builder.AddComponentParameter(27, "Label", (string)Text["Components_ResizeResources"]);
        // The raw width is stored as reported; ToolWindowWidth clamps it each time it is read.
        builder.AddComponentParameter(28, "OnResize", EventCallback.Factory.Create<int>(this, width => _toolWindowWidth = width));
        // The width of the area becomes new limits through LimitsIn, and from then on
        // ToolWindowWidth clamps against those limits.
        builder.AddComponentParameter(29, "OnAreaResize", EventCallback.Factory.Create<int>(this, width => _limits = LimitsIn(width)));
        builder.CloseComponent();
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "components-explorer-editor");
        // The editor area is left empty; it only takes up the room beside the splitter.
        builder.CloseElement();
        // Three closes, for the area, the explorer div and the section, in the reverse of the
        // order they were opened.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws a FloatingToolWindow holding a small tool window with a hint. It keeps the dropped
    /// place in _floating and the measured room in _floatingRoom.
    /// </summary>
    private void FloatingSample(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "components-group");
        builder.AddAttribute(2, "data-floating-tool-window");
        GroupTitle(builder, 3, "Components_FloatingToolWindow");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "components-floating");
        builder.OpenComponent<FloatingToolWindow>(8);
        // FloatingShown fits the stored place into the last room that was measured.
        builder.AddComponentParameter(9, "Bounds", FloatingShown);
        // The dropped bounds are copied field by field into the stored type unfitted; fitting
        // happens only when they are read back.
        builder.AddComponentParameter(10, "OnPlace", EventCallback.Factory.Create<FloatingBounds>(this, bounds => _floating = new ToolWindowBounds
        {
            X = bounds.X, Y = bounds.Y,
            Width = bounds.Width, Height = bounds.Height
        }));
        // Until the first report this stays null, and FloatingShown then uses the stored bounds as
        // they are.
        builder.AddComponentParameter(11, "OnAreaResize", EventCallback.Factory.Create<AreaSize>(this, area => _floatingRoom = area));
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<ToolWindow>(0);
            content.AddComponentParameter(1, "Title", (string)Text["Components_Logs"]);
            content.AddAttribute(2, "ChildContent", (RenderFragment)(inner =>
            {
                inner.OpenElement(0, "p");
                inner.AddAttribute(1, "class", "components-floating-hint");
                inner.AddContent(2, (string)Text["Components_Floating_Hint"]);
                inner.CloseElement();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the editor tabs, with selection and closing both written back to fields.
    /// </summary>
    private void TabsSample(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "components-group");
        builder.AddAttribute(2, "data-editor-tabs");
        GroupTitle(builder, 3, "Components_EditorTabs");
        builder.OpenComponent<EditorTabs>(6);
        builder.AddComponentParameter(7, "Label", (string)Text["Components_EditorTabs"]);
        // EditorTabItems hands back one cached list until the tab count or the read sample's
        // edited state changes.
        builder.AddComponentParameter(8, "Tabs", EditorTabItems);
        builder.AddComponentParameter(9, "Selected", _tab);
        builder.AddComponentParameter(10, "SelectedChanged", EventCallback.Factory.Create<string>(this, key => _tab = key));
        // Closing removes the tab and can move the selection; see CloseTab.
        builder.AddComponentParameter(11, "OnClose", EventCallback.Factory.Create<string>(this, CloseTab));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws a YAML code editor whose text is bound both ways to _code.
    /// </summary>
    private void CodeSample(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "components-group");
        builder.AddAttribute(2, "data-code-editor");
        GroupTitle(builder, 3, "Components_Editor");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "components-editor");
        builder.OpenComponent<CodeEditor>(8);
        builder.AddComponentParameter(9, "Language", CodeLanguage.Yaml);
        builder.AddComponentParameter(10, "Label", (string)Text["Components_Manifest_Name"]);
        builder.AddComponentParameter(11, "Value", _code);
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _code = value));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// A manifest editor's frame in the named state, with the name and hint every sample shares.
    /// </summary>
    private void OpenManifest(RenderTreeBuilder builder, int sequence, string state)
    {
        // Opens a div and a ManifestEditor and leaves both open, using sequence to sequence+5.
        // Callers add their parameters from sequence+6 and must then call CloseSample.
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "components-manifest");
        builder.AddAttribute(sequence + 2, "data-manifest", state);
        builder.OpenComponent<ManifestEditor>(sequence + 3);
        builder.AddComponentParameter(sequence + 4, "Label", (string)Text["Components_Manifest_Name"]);
        builder.AddComponentParameter(sequence + 5, "Hint", Text["Components_Manifest_Hint"]);
    }

    /// <summary>
    /// Closes the component first and then the div, the reverse of the order that OpenManifest and
    /// OpenTable opened them.
    /// </summary>
    private static void CloseSample(RenderTreeBuilder builder)
    {
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// An inline banner of the given kind, with a detail and actions where there are any.
    /// </summary>
    private static RenderFragment Notice(BannerKind kind, string text, string? detail = null, RenderFragment? actions = null) => builder =>
    {
        // The numbers 4 and 5 are fixed even though they are added conditionally, so a missing
        // detail or action leaves that parameter unset rather than passing null.
        builder.OpenComponent<Banner>(0);
        builder.AddComponentParameter(1, "Kind", kind);
        builder.AddComponentParameter(2, "Inline", true);
        builder.AddComponentParameter(3, "Text", text);
        if (detail is not null)
            builder.AddComponentParameter(4, "Detail", detail);
        if (actions is not null)
            builder.AddAttribute(5, "Actions", actions);
        builder.CloseComponent();
    };

    private void ReadSample(RenderTreeBuilder builder)
    {
        // Read once per render and used both as the fallback text and as the baseline for
        // Modified.
        var sample = (string)Text["Components_Editor_Sample"];
        OpenManifest(builder, 0, "read");
        builder.AddComponentParameter(6, "Yaml", _edited ?? sample);
        builder.AddComponentParameter(7, "YamlChanged", EventCallback.Factory.Create<string>(this, text => _edited = text));
        builder.AddComponentParameter(8, "Folded", TheBlocksFolded);
        builder.AddComponentParameter(9, "Loading", _reloading);
        // Loading and Slow both follow _reloading, so one reload click shows the slow loading
        // state and the next clears it.
        builder.AddComponentParameter(10, "Slow", _reloading);
        // An edit counts as modified only if it differs from the sample. If the text is typed back
        // to the sample, Modified is false, yet _edited stays non-null and the web tab stays
        // marked.
        builder.AddComponentParameter(11, "Modified", _edited is not null && _edited != sample);
        builder.AddComponentParameter(12, "OnReload", EventCallback.Factory.Create(this, () => _reloading = !_reloading));
        // Apply drops the edit, which brings back the sample text and clears both marks.
        builder.AddComponentParameter(13, "OnApply", EventCallback.Factory.Create(this, () => _edited = null));
        CloseSample(builder);
    }

    private void ManifestStatesSample(RenderTreeBuilder builder)
    {
        // Each frame takes a block of ten numbers (0, 10, 20): six go to OpenManifest and the
        // parameters follow.
        OpenManifest(builder, 0, "applying");
        builder.AddComponentParameter(6, "Yaml", (string)Text["Components_Editor_Sample"]);
        builder.AddComponentParameter(7, "Modified", true);
        builder.AddComponentParameter(8, "Applying", true);
        CloseSample(builder);

        OpenManifest(builder, 10, "refused");
        builder.AddComponentParameter(16, "Yaml", (string)Text["Components_Editor_Sample"]);
        builder.AddComponentParameter(17, "Modified", true);
        // The refused state carries an error banner with a detail and stays modified.
        builder.AddAttribute(18, "Notice", Notice(BannerKind.Error, (string)Text["Components_Manifest_Refused"], (string)Text["Components_Manifest_Refused_Detail"]));
        CloseSample(builder);

        OpenManifest(builder, 20, "gone");
        builder.AddComponentParameter(26, "Yaml", (string)Text["Components_Editor_Sample"]);
        // The gone state carries only a warning banner and is not marked modified.
        builder.AddAttribute(27, "Notice", Notice(BannerKind.Warning, (string)Text["Components_Manifest_Gone"]));
        CloseSample(builder);
    }

    private void ProblemsSample(RenderTreeBuilder builder)
    {
        // The problems frame gets three handlers; each works only from the text and cursor it is
        // passed.
        OpenManifest(builder, 0, "problems");
        builder.AddComponentParameter(6, "Yaml", _withProblems ?? (string)Text["Components_Editor_Problems_Sample"]);
        builder.AddComponentParameter(7, "YamlChanged", EventCallback.Factory.Create<string>(this, text => _withProblems = text));
        // The casts fix each method group to the exact delegate type the parameter is set with.
        builder.AddComponentParameter(8, "Validate", (Func<string, CancellationToken, Task<IReadOnlyList<ManifestProblem>>>)SampleProblemsAsync);
        builder.AddComponentParameter(9, "Describe", (Func<string, int, int, CancellationToken, Task<ManifestFieldDocumentation?>>)SampleDocumentationAsync);
        builder.AddComponentParameter(10, "Complete", (Func<string, int, int, CancellationToken, Task<ManifestCompletion?>>)SampleCompletionAsync);
        CloseSample(builder);
    }

    private void ManifestLoadingSample(RenderTreeBuilder builder)
    {
        // Loading without any Yaml shows the editor's state before any text has arrived.
        OpenManifest(builder, 0, "loading");
        builder.AddComponentParameter(6, "Loading", true);
        builder.AddComponentParameter(7, "Slow", true);
        CloseSample(builder);
    }

    /// <summary>
    /// A table's frame in the named shape, with the name and empty text every sample shares.
    /// </summary>
    private void OpenTable(RenderTreeBuilder builder, int sequence, string shape)
    {
        // The table counterpart of OpenManifest: it uses sequence to sequence+5 and leaves the div
        // and the ResourceTable open for CloseSample.
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "components-table");
        builder.AddAttribute(sequence + 2, "data-table", shape);
        builder.OpenComponent<ResourceTable>(sequence + 3);
        builder.AddComponentParameter(sequence + 4, "Label", (string)Text["Components_Tree_Pods"]);
        builder.AddComponentParameter(sequence + 5, "EmptyText", Text["Components_Table_Empty"]);
    }

    private void RowsSample(RenderTreeBuilder builder)
    {
        OpenTable(builder, 0, "rows");
        // Rows are the filtered set, while Total stays the full count, so a filter of "web" shows
        // 2 rows against a total of 6.
        builder.AddComponentParameter(6, "Rows", _filtered);
        builder.AddComponentParameter(7, "Total", Laid.Count);
        builder.AddComponentParameter(8, "ShowNamespace", true);
        builder.AddComponentParameter(9, "Filter", _filter);
        builder.AddComponentParameter(10, "FilterChanged", EventCallback.Factory.Create<string>(this, FilterTheRows));
        // Filtering does not touch the selection, so a selected row can be filtered out of view
        // and still stay selected.
        builder.AddComponentParameter(11, "Selection", _row);
        builder.AddComponentParameter(12, "SelectionChanged", EventCallback.Factory.Create<ResourceSelection>(this, value => _row = value));
        CloseSample(builder);
    }

    private void SeveralSample(RenderTreeBuilder builder)
    {
        OpenTable(builder, 0, "several");
        builder.AddComponentParameter(6, "Rows", Laid);
        builder.AddComponentParameter(7, "Total", Laid.Count);
        builder.AddComponentParameter(8, "ShowNamespace", true);
        // Starts with three keys selected, across both namespaces.
        builder.AddComponentParameter(9, "Selection", _several);
        builder.AddComponentParameter(10, "SelectionChanged", EventCallback.Factory.Create<ResourceSelection>(this, value => _several = value));
        CloseSample(builder);
    }

    private void TableStatesSample(RenderTreeBuilder builder)
    {
        // Each table takes a block of ten numbers. This first one has no rows and no Total.
        OpenTable(builder, 0, "empty");
        builder.AddComponentParameter(6, "Rows", None);
        CloseSample(builder);

        // No-match pairs the empty rows with a Total and a filter text; no filtering actually runs
        // here, the constant is only shown.
        OpenTable(builder, 10, "no-match");
        builder.AddComponentParameter(16, "Rows", None);
        builder.AddComponentParameter(17, "Total", Laid.Count);
        builder.AddComponentParameter(18, "Filter", TheFilterOfNoRow);
        CloseSample(builder);

        // Truncated shows every row with the truncated flag set.
        OpenTable(builder, 20, "truncated");
        builder.AddComponentParameter(26, "Rows", Laid);
        builder.AddComponentParameter(27, "Total", Laid.Count);
        builder.AddComponentParameter(28, "Truncated", true);
        CloseSample(builder);

        // Loading has no rows at all, while stale below keeps its rows while loading.
        OpenTable(builder, 30, "loading");
        builder.AddComponentParameter(36, "Loading", true);
        builder.AddComponentParameter(37, "Slow", true);
        CloseSample(builder);

        OpenTable(builder, 40, "stale");
        builder.AddComponentParameter(46, "Rows", Laid);
        builder.AddComponentParameter(47, "Total", Laid.Count);
        builder.AddComponentParameter(48, "Loading", true);
        builder.AddComponentParameter(49, "Slow", true);
        CloseSample(builder);

        // Forbidden and failed both show no rows with a banner, a warning in one and an error in
        // the other.
        OpenTable(builder, 50, "forbidden");
        builder.AddComponentParameter(56, "Rows", None);
        builder.AddAttribute(57, "Notice", Notice(BannerKind.Warning, (string)Text["Components_Table_Forbidden"]));
        CloseSample(builder);

        OpenTable(builder, 60, "failed");
        builder.AddComponentParameter(66, "Rows", None);
        builder.AddAttribute(67, "Notice", Notice(
            BannerKind.Error,
            (string)Text["Components_Table_Failed"],
            (string)Text["Components_Table_Detail"],
            actions =>
            {
                actions.OpenComponent<Link>(0);
                actions.AddComponentParameter(1, "Label", (string)Text["Components_Table_Retry"]);
                // The retry link fills the banner's action slot; its click changes no state.
                actions.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create(this, () => { }));
                actions.CloseComponent();
            }));
        CloseSample(builder);
    }

    /// <inheritdoc />
    protected override void ShowTheSamples()
    {
        // Each Set gets the mutable fields its sample reads. A sample that starts reading another
        // field needs that field added to its tuple here.
        _toolWindowShown.Set((_toolWindowOpen, _toolWindowWidth, _limits, _treeRows, _treeSelected));
        _floatingShown.Set((_floating, _floatingRoom));
        // The tabs tuple holds the selection plus the two values that EditorTabItems keys its
        // cache on.
        _tabsShown.Set((_tab, _tabs.Count, _edited is not null));
        _codeShown.Set(_code);
        _readShown.Set((_edited, _reloading));
        _problemsShown.Set(_withProblems);
        _rowsShown.Set((_filter, _filtered, _row));
        _severalShown.Set(_several);
    }

    /// <summary>
    /// The tree's rows laid out again with the given keys expanded.
    /// </summary>
    private void Expand(IReadOnlySet<string> expanded) => _treeRows = TreeRows.Of(TreeItems, expanded);

    /// <summary>
    /// A set of keys compared ordinally, as the tree takes its expanded ones.
    /// </summary>
    private static HashSet<string> Keys(params string[] keys) => new(keys, StringComparer.Ordinal);

    /// <summary>
    /// The explanation under the cursor, from a small fixed vocabulary.
    /// </summary>
    private Task<ManifestFieldDocumentation?> SampleDocumentationAsync(string yaml, int line, int column, CancellationToken cancellationToken)
    {
        // Works on the single line under the cursor; LineOf gives an empty string when the line is
        // out of range.
        var source = LineOf(yaml, line);
        // Leading spaces and dashes both count as indent, so "  - image: x" has an indent of 4 and
        // the key begins after the list dash.
        var indent = source.Length - source.TrimStart(' ', '-').Length;
        // With no colon, colon is -1 and the range test below fails, so the result is null.
        var colon = source.IndexOf(':', StringComparison.Ordinal);
        // The column is 1-based. For "  replicas: 3", the indent is 2 and the colon is at 10, so
        // columns 3 to 10 pick the key "replicas" and column 11, on the colon, gives null.
        var key = column - 1 >= indent && column - 1 < colon ? source[indent..colon] : null;
        ManifestFieldDocumentation? field = key switch
        {
            "replicas" => new ManifestFieldDocumentation
            {
                Path = "spec.replicas",
                Type = ManifestValueType.Number,
                Description = (string)Text["Components_Editor_Documentation_Replicas"],
            },
            "template" => new ManifestFieldDocumentation
            {
                Path = "spec.template",
                Type = ManifestValueType.Object,
                Required = true,
                Description = (string)Text["Components_Editor_Documentation_Template"],
            },
            "image" => new ManifestFieldDocumentation
            {
                Path = "spec.template.spec.containers[].image",
                Type = ManifestValueType.String,
                Description = (string)Text["Components_Editor_Documentation_Image"],
            },
            _ => null,
        };
        // The answer is computed synchronously and returned as a completed task.
        return Task.FromResult(field);
    }

    /// <summary>
    /// What completes the line under the cursor: the values a pull policy is, at the value's
    /// place, and the fields the specification may then hold that it does not yet, under the
    /// block it indents.
    /// </summary>
    private static readonly IReadOnlyList<string> ThePullPolicies = ["Always", "IfNotPresent", "Never"];
    /// <summary>
    /// A fixed list, in alphabetical order. It is offered as it stands, whatever the text already
    /// holds.
    /// </summary>
    private static readonly (string Key, ManifestValueType Type)[] TheSpecNotWritten =
    [
        ("minReadySeconds", ManifestValueType.Number),
        ("paused", ManifestValueType.Boolean),
        ("progressDeadlineSeconds", ManifestValueType.Number),
        ("revisionHistoryLimit", ManifestValueType.Number),
        ("selector", ManifestValueType.Object),
        ("strategy", ManifestValueType.Object),
    ];

    /// <summary>
    /// Offers pull policy values after "imagePullPolicy: " on the line so far. Otherwise it offers
    /// spec fields on a line of two spaces followed by letters only, and for any other line it
    /// returns null.
    /// </summary>
    private Task<ManifestCompletion?> SampleCompletionAsync(string yaml, int line, int column, CancellationToken cancellationToken)
    {
        // Keeps only the text before the cursor, clamped to the line. Column 1 gives an empty
        // string, and a column past the end gives the whole line.
        var source = LineOf(yaml, line)[..Math.Clamp(column - 1, 0, LineOf(yaml, line).Length)];
        var value = source.IndexOf("imagePullPolicy: ", StringComparison.Ordinal);
        // The option column is 1-based. With the key at index 4 and a marker 17 characters long,
        // the value starts at zero-based 21, which is column 22.
        if (value >= 0)
            return Task.FromResult<ManifestCompletion?>(new ManifestCompletion
            {
                Line = line,
                Column = value + "imagePullPolicy: ".Length + 1,
                Options = [.. ThePullPolicies.Select(policy => new ManifestCompletionOption
                {
                    Text = policy,
                    Insert = policy,
                    Kind = ManifestCompletionKind.Value,
                })],
            });
        // Only lines indented exactly two spaces qualify: "  rep" and "  " get options, while "
        // rep" (a space at the third place) and "  replicas:" (a colon) get null.
        if (!source.StartsWith("  ", StringComparison.Ordinal) || !HoldsOnlyLetters(source.AsSpan(2)))
            return Task.FromResult<ManifestCompletion?>(null);
        // Column 3 is where the key starts, just after the two-space indent. Object fields are
        // inserted with a colon, a line break and a four-space indent; other fields get ": ".
        return Task.FromResult<ManifestCompletion?>(new ManifestCompletion
        {
            Line = line,
            Column = 3,
            Options = [.. TheSpecNotWritten.Select(field => new ManifestCompletionOption
            {
                Text = field.Key,
                Insert = field.Type == ManifestValueType.Object ? field.Key + ":\n    " : field.Key + ": ",
                Kind = ManifestCompletionKind.Field,
                Type = field.Type,
            })],
        });
    }

    /// <summary>
    /// Whether what is typed so far is a start a key could still be, so a space after it is
    /// not offered where one cannot lead anywhere.
    /// </summary>
    private static bool HoldsOnlyLetters(ReadOnlySpan<char> text)
    {
        // An empty span has no character to fail, so it returns true.
        foreach (var character in text)
            if (!char.IsAsciiLetter(character)) return false;
        return true;
    }

    /// <summary>
    /// What a 1 based line of a text holds, or nothing where the text has fewer.
    /// </summary>
    private static string LineOf(string yaml, int line)
    {
        var start = 0;
        for (var current = 1; current < line; current++)
        {
            // If the text runs out of newlines before the requested line, that line does not
            // exist.
            var ended = yaml.IndexOf('\n', start);
            if (ended < 0) return string.Empty;
            start = ended + 1;
        }
        var finish = yaml.IndexOf('\n', start);
        return line < 1 ? string.Empty : finish < 0 ? yaml[start..] : yaml[start..finish];
    }

    /// <summary>
    /// The problems of the problems sample: a value of the wrong type where a number goes, a
    /// field that matches nothing, and a name that is required. Any other text has none.
    /// </summary>
    private Task<IReadOnlyList<ManifestProblem>> SampleProblemsAsync(string yaml, CancellationToken cancellationToken)
    {
        // Problems come only for the exact localized problems text; any edit at all yields an
        // empty list.
        IReadOnlyList<ManifestProblem> problems = yaml == (string)Text["Components_Editor_Problems_Sample"]
            ? [
                new()
                {
                    // The positions are fixed and only match that exact text.
                    Kind = ManifestProblemKind.WrongType,
                    Severity = ManifestProblemSeverity.Error,
                    Expected = ManifestValueType.Number,
                    Line = 6,
                    Column = 13,
                    EndLine = 6,
                    EndColumn = 19,
                },
                new()
                {
                    Kind = ManifestProblemKind.UnknownField,
                    Severity = ManifestProblemSeverity.Warning,
                    Subject = "replicaz",
                    Line = 7,
                    Column = 3,
                    EndLine = 7,
                    EndColumn = 11,
                },
                new()
                {
                    Kind = ManifestProblemKind.MissingField,
                    Severity = ManifestProblemSeverity.Error,
                    Subject = "name",
                    Line = 11,
                    Column = 9,
                    EndLine = 11,
                    EndColumn = 14,
                },
            ]
            : [];
        // Returned as a completed task, like the other two handlers.
        return Task.FromResult(problems);
    }

    /// <summary>
    /// The blocks the read sample shows folded.
    /// </summary>
    private static readonly IReadOnlyList<string> TheBlocksFolded = ["metadata.managedFields", "status"];

    /// <summary>
    /// This must stay declared above Rows, because static initializers run in textual order and
    /// Rows reads it through Row; declared below, every CreatedAt would be the default.
    /// </summary>
    private static readonly DateTimeOffset Created = new(2026, 9, 1, 0, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// A summary of a resource, created at the sample's one instant.
    /// </summary>
    private static ResourceSummaryView Row(string name, string space, ResourceHealth health, string? status, AgeUnit unit, int age) =>
        new()
        {
            Name = name,
            Namespace = space,
            CreatedAt = Created,
            Age = new ResourceAgeView { Value = age, Unit = unit },
            Health = health,
            StatusText = status,
        };

    /// <summary>
    /// The rows, one per thing a row can show of itself: a status a health left up to it, one
    /// it words itself, one with nothing to say, and a namespace to the side of the age.
    /// </summary>
    private static IReadOnlyList<ResourceSummaryView> Rows { get; } = [
        Row("coredns-5f7d8-abcde", "kube-system", ResourceHealth.Healthy, "Running 1/1", AgeUnit.Days, 26),
        Row("metrics-server-6d94-ghijk", "kube-system", ResourceHealth.Failing, "CrashLoopBackOff", AgeUnit.Hours, 3),
        Row("web-7d4b9-x2x8k", "default", ResourceHealth.Warning, "Running 1/2", AgeUnit.Minutes, 12),
        Row("web.17a9", "default", ResourceHealth.Unknown, "BackOff: Pod/web-7d4b9-x2x8k", AgeUnit.Seconds, 40),
        Row("kubernetes", "default", ResourceHealth.Neutral, "ClusterIP", AgeUnit.Days, 30),
        Row("settings", "default", ResourceHealth.Neutral, null, AgeUnit.Days, 4) with { StatusKeys = 3 },
    ];

    /// <summary>
    /// The same rows once the page has laid them out, which is the <em>only</em> thing any
    /// table in this application is handed.
    /// </summary>
    private static TableRows<ResourceRowView> Laid { get; } =
        TableRows<ResourceRowView>.Of(Rows.Select(item => new ResourceRowView { Item = item }), row => row.Key);

    /// <summary>
    /// The same sample with nothing in it: what a view still establishing says, and what it
    /// says once every row is filtered away.
    /// </summary>
    private static TableRows<ResourceRowView> None { get; } =
        TableRows<ResourceRowView>.Of(Array.Empty<ResourceRowView>(), row => row.Key);

    /// <summary>
    /// The selected row of the filtered table, the filter it is under, and the rows it leaves.
    /// </summary>
    private ResourceSelection _row = SelectionOf("default/web-7d4b9-x2x8k");

    /// <summary>
    /// An empty filter matches the starting rows, since _filtered starts as Laid itself.
    /// </summary>
    private string _filter = string.Empty;
    /// <summary>
    /// Laid is initialized after Rows, so Rows must stay above it for the same textual-order
    /// reason.
    /// </summary>
    private TableRows<ResourceRowView> _filtered = Laid;
    /// <summary>
    /// The keys must match the row keys of Laid exactly.
    /// </summary>
    private ResourceSelection _several = SelectionOf("kube-system/coredns-5f7d8-abcde", "default/web-7d4b9-x2x8k", "default/kubernetes");

    /// <summary>
    /// None of the six names contain this text, which fits the empty rows it is shown with.
    /// </summary>
    private const string TheFilterOfNoRow = "zzz";

    /// <summary>
    /// The filter as it is applied here: a case-insensitive substring scan over the rows' names.
    /// </summary>
    private void FilterTheRows(string filter)
    {
        // The text is stored as typed, and the rows are worked out again from Laid each time, not
        // from the last result.
        _filter = filter;
        // An empty filter gives back Laid itself. Matching looks at names only, not namespaces, so
        // "web" keeps web-7d4b9-x2x8k and web.17a9.
        _filtered = filter.Length == 0
            ? Laid
            : TableRows<ResourceRowView>.Of(Laid.Where(row => row.Item.Name.Contains(filter, StringComparison.OrdinalIgnoreCase)), row => row.Key);
    }

    /// <summary>
    /// The tree's items: the workloads with their pods and deployments, each with a count, and
    /// the network with its services.
    /// </summary>
    private IReadOnlyList<TreeItem> TreeItems => [
        new TreeItem
        {
            // The keys stay fixed while the labels are localized. The list is rebuilt on every
            // read, and the hints are fixed counts formatted in the current culture.
            Key = "workloads",
            Label = (string)Text["Components_Tree_Workloads"],
            Icon = "nodes/folder",
            Children = [
                new TreeItem { Key = "pods", Label = (string)Text["Components_Tree_Pods"], Hint = 3.ToString(System.Globalization.CultureInfo.CurrentCulture) },
                new TreeItem { Key = "deployments", Label = (string)Text["Components_Tree_Deployments"], Hint = 2.ToString(System.Globalization.CultureInfo.CurrentCulture) },
            ],
        },
        new TreeItem
        {
            Key = "network",
            Label = (string)Text["Components_Tree_Network"],
            Icon = "nodes/folder",
            Children = [new TreeItem { Key = "services", Label = (string)Text["Components_Tree_Services"] }],
        },
    ];

    /// <summary>
    /// Which of the sample's rows are at the named paths, so two selections write fewer
    /// numbers than a run out of raw indices does.
    /// </summary>
    private static ResourceSelection SelectionOf(params string[] keys)
    {
        // The selection is tied to the full laid-out rows, not to a filtered set.
        var rows = Laid;
        // Starts empty and toggles each key in turn.
        var selected = RowSelection.None;
        foreach (var key in keys)
            selected = selected.Toggled(key);
        // Among records which rows the keys were chosen from.
        return new ResourceSelection { Selected = selected, Among = rows };
    }

    /// <summary>
    /// The tool window's own state: its id, whether it is open, its width and limits, the
    /// floating panel's place and room, and the tree.
    /// </summary>
    private readonly string _toolWindowId = $"components-resources-{Guid.NewGuid():N}";
    /// <summary>
    /// Starts open.
    /// </summary>
    private bool _toolWindowOpen = true;
    /// <summary>
    /// Starts at the default width of unmeasured limits, until the splitter reports a real one.
    /// </summary>
    private int _toolWindowWidth = ToolWindowSizing.Unmeasured().Default;
    /// <summary>
    /// Unmeasured until the splitter's first area report replaces these with LimitsIn.
    /// </summary>
    private ToolWindowLimits _limits = ToolWindowSizing.Unmeasured();
    /// <summary>
    /// A starting place in pixels; fitting into the room happens in FloatingShown.
    /// </summary>
    private ToolWindowBounds _floating = new() { X = 24, Y = 16, Width = 320, Height = 180 };
    private AreaSize? _floatingRoom;
    /// <summary>
    /// Empty until OnInitialized expands the workloads node.
    /// </summary>
    private TreeRows _treeRows = TreeRows.Empty;
    /// <summary>
    /// "pods" is a child of workloads, the node OnInitialized opens.
    /// </summary>
    private string? _treeSelected = "pods";

    /// <summary>
    /// The limits the splitter is drawn with: the screen's own, within its own room.
    /// </summary>
    private SplitterLimits SplitterLimits =>
        new()
        {
            Minimum = _limits.Minimum,
            Maximum = _limits.Maximum,
            Default = _limits.Default,
        };

    /// <summary>
    /// The limits a room of the given width holds.
    /// </summary>
    private static ToolWindowLimits LimitsIn(int area) =>
        ToolWindowSizing.LimitsWithin(
            ToolWindowSide.Start,
            Math.Max(area, 0),
            ToolWindowSizing.MinimumOn(ToolWindowSide.Start),
            ToolWindowSizing.EditorMinimumOn(ToolWindowSide.Start));

    /// <summary>
    /// Math.Clamp throws when its minimum exceeds its maximum, so the upper bound is raised to the
    /// minimum. With a minimum of 200 and a maximum of 150 the width is 200; with 180 and 400, a
    /// stored 500 becomes 400.
    /// </summary>
    private int ToolWindowWidth => Math.Clamp(_toolWindowWidth, _limits.Minimum, Math.Max(_limits.Minimum, _limits.Maximum));

    /// <summary>
    /// The one the panel is drawn at: where the drop left it, kept inside the room it was
    /// last measured in.
    /// </summary>
    private FloatingBounds FloatingShown
    {
        get
        {
            // The fitted bounds are used only for drawing and never written back to _floating.
            var shown = _floatingRoom is { } area ? _floating.Within(area.Width, area.Height) : _floating;
            // Copied into the type the component takes.
            return new FloatingBounds { X = shown.X, Y = shown.Y, Width = shown.Width, Height = shown.Height };
        }
    }

    /// <summary>
    /// The code editor's text from the screen's sample, the workloads opened, and the samples shown.
    /// </summary>
    protected override void OnInitialized()
    {
        // Text is injected before OnInitialized runs, so the localized sample is available here.
        _code = (string)Text["Components_Editor_Sample"];
        // Lays out the tree with only workloads open.
        Expand(Keys("workloads"));
        // Runs last, so the first snapshots already hold the code text and the laid-out tree.
        ShowTheSamples();
    }

    /// <summary>
    /// The tabs last handed over, with the count and the inspection they were worked out for.
    /// </summary>
    private (int Tabs, bool Inspecting, IReadOnlyList<EditorTabItem> Items)? _tabItems;

    /// <summary>
    /// The tabs as the editor is handed them, worked out once per count and inspection rather
    /// than once per paint.
    /// </summary>
    private IReadOnlyList<EditorTabItem> EditorTabItems
    {
        get
        {
            // The web tab's modified mark follows whether the read sample holds an edit.
            var inspecting = _edited is not null;
            // Returns the cached list when both the count and the inspecting flag match the values
            // it was built for.
            if (_tabItems is (var tabs, var was, var items) && tabs == _tabs.Count && was == inspecting)
                return items;
            // Rebuilt in tab order; only the web tab gets an icon, a title and a modified mark.
            var list = new List<EditorTabItem>(_tabs.Count);
            foreach (var tab in _tabs)
                list.Add(tab == "web"
                    ? new EditorTabItem
                    {
                        Key = tab,
                        Label = TabLabel(tab),
                        Before = builder =>
                        {
                            builder.OpenComponent<Icon>(0);
                            builder.AddComponentParameter(1, "Name", "fileTypes/text");
                            builder.CloseComponent();
                        },
                        Title = Text["Components_Manifest_Title"].Value,
                        Modified = inspecting,
                    }
                    : new EditorTabItem { Key = tab, Label = TabLabel(tab) });
            // The new list is stored along with the two values it was built for.
            _tabItems = (_tabs.Count, inspecting, list);
            return list;
        }
    }

    /// <summary>
    /// Any key other than the three named gets the services label, which covers "services".
    /// </summary>
    private string TabLabel(string tab) =>
        tab switch
        {
            "pods" => (string)Text["Components_Tree_Pods"],
            "deployments" => (string)Text["Components_Tree_Deployments"],
            "web" => (string)Text["Components_Manifest_Name"],
            _ => (string)Text["Components_Tree_Services"],
        };

    /// <summary>
    /// A tab closed with what it held, the neighbour that is left taking the open one.
    /// </summary>
    private void CloseTab(string tab)
    {
        // The index is taken before removal so the neighbour can be found in the shortened list.
        var at = _tabs.IndexOf(tab);
        _tabs.Remove(tab);
        // Only a closed selected tab moves the selection, to the tab before it, or to the first if
        // it was first. Closing the selected "deployments" from pods, deployments, services, web
        // selects pods; closing the last tab selects nothing.
        if (_tab == tab)
            _tab = _tabs.Count == 0 ? null : _tabs[Math.Max(at - 1, 0)];
    }
}
