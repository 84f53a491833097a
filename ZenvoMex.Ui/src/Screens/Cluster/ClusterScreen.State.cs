using System.Collections.Immutable;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Jalronor.Sdk.ApiClient;
using Jalronor.Sdk.Desktop.Ui.Components.Editor;
using Jalronor.Sdk.Desktop.Ui.Screens.MainWindow;
using Jalronor.Sdk.Desktop.Sessions;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Editor;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Tabs;
using Jalronor.Sdk.Ui.Components.Trees;
using ZenvoMex.Application.Dashboards;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Contracts.Forwarding;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Contracts.Topology;
using ZenvoMex.Domain.Sessions;
using ZenvoMex.Ui.Components.Dashboards;
using ZenvoMex.Ui.Components.Editor;
using ZenvoMex.Ui.Components.Shell;
using ZenvoMex.Ui.Components.Topology;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// One opened cluster — the shell behind named-context routes, every screen
/// against the opened cluster. The tab workspace is the opened cluster's alone.
/// </summary>
public sealed partial class ClusterScreen : ComponentBase, IAsyncDisposable, IClusterTabNames
{
    /// <summary>The opened cluster's context name from the route — unique per
    /// process, the stacked panel's reuse key. Empty only before the route
    /// parameter binds.</summary>
    [Parameter]
    public string Context { get; set; } = string.Empty;

    /// <summary>The cluster's active port forwards.</summary>
    private IReadOnlyList<ActivePortForward> Forwards { get; set; } = [];

    /// <summary>
    /// Bumped to redraw the analysis face without rebuilding the other regions.
    /// </summary>
    private readonly ObservedState<long> _analysisTicks = new(0);

    /// <summary>Findings groups the user collapsed.</summary>
    private IReadOnlySet<string> _findingsCollapsed = new HashSet<string>(StringComparer.Ordinal);

    /// <summary>Every dashboard saved against the connection the way the tree
    /// draws them; reloaded once the assistant creates one, the save is not
    /// this screen's to read back.</summary>
    private IReadOnlyList<DashboardView> _dashboards = [];

    /// <summary>This window's editor workspace, wrapping the shared
    /// two-segment-group controller and the browse / re-opening
    /// invariant.</summary>
    private readonly EditorWorkspace<ClusterTab> _editor = new();

    /// <summary>Every resource tab in the current workspace, recounted on
    /// each restore.</summary>
    private HashSet<ClusterTab> _open = [];

    /// <summary>The open pod-log tabs, in the strip's order.</summary>
    private readonly List<LogTab> _logs = [];

    /// <summary>The cluster's named contexts; loading once the connection is
    /// known.</summary>
    private IReadOnlyList<ClusterContextView> _contexts = [];
    /// <summary>
    /// Resource kinds the connection offers, and the layout they were grouped into; None until the
    /// first load.
    /// </summary>
    private IReadOnlyList<ResourceKindView> _kinds = [];
    private ResourceKindsLayout _known = ResourceKindsLayout.None;
    /// <summary>
    /// The tree as drawn, derived from the kinds, the kind search and the expanded branches.
    /// </summary>
    private IReadOnlyList<TreeItem> _tree = [];

    /// <summary>
    /// Branches open by default — the last visit's layout, else the
    /// workloads branch alone.
    /// </summary>
    private IReadOnlySet<string> _expanded =
        new HashSet<string>(StringComparer.Ordinal) { BranchOf(ResourceCategory.Workloads) };

    /// <summary>
    /// Open manifest tabs' buffers: a resource's YAML opened in the buffer
    /// editor for editing and dry-running — unsaved text must survive
    /// switching away to another tab and back. Rebuilt to exactly the live
    /// manifest tabs each restore.
    /// </summary>
    private readonly Dictionary<int, ManifestEditor> _manifests = [];

    /// <summary>
    /// The log strip's tab faces, rebuilt from the log tabs whenever the strip region is redrawn.
    /// </summary>
    private IReadOnlyList<HeaderTabItem> _logTabItems = [];
    /// <summary>
    /// Cancelled when the screen is disposed, so background loops and watches started here stop
    /// with it.
    /// </summary>
    private readonly CancellationTokenSource _leaving = new();
    /// <summary>
    /// The background task kept running for this screen; starts completed so disposal can always
    /// await it.
    /// </summary>
    private Task _keeping = Task.CompletedTask;

    /// <summary>
    /// The context whose saved layout was last applied, so a route change to another context
    /// reloads the layout instead of reusing this one's.
    /// </summary>
    private string _layoutContext = string.Empty;
    /// <summary>
    /// The tree's kind filter text; empty shows every kind.
    /// </summary>
    private string _kindSearch = string.Empty;

    /// <summary>Pods lately reported crash-looping, with when each was last
    /// told about.</summary>
    private readonly Dictionary<string, DateTimeOffset> _podsTold =
        new(StringComparer.Ordinal);

    /// <summary>Recent notes already delivered to the open conversation —
    /// the caller's own dedup, since the drawer owns no note dedup.</summary>
    private readonly List<(DateTimeOffset At, string Note)> _failuresTold = [];

    /// <summary>
    /// Header region: the connection, the namespace filter and the project
    /// switch, re-emitted only when the derived value changes.
    /// </summary>
    private readonly ObservedState<TopView> _topRegion =
        new(new TopView(null, null, []));

    /// <summary>
    /// These counters are bumped to redraw a region; only the change matters, so the values
    /// themselves carry no meaning.
    /// </summary>
    private readonly ObservedState<long> _bannerRegion = new(0);
    private readonly ObservedState<long> _centerRegion = new(0);

    /// <summary>
    /// Status bar = current tab's breadcrumb + widgets, compared by
    /// reference.
    /// </summary>
    private readonly ObservedState<StatusView> _statusRegion =
        new(new StatusView([], []), ReferenceEqualityComparer.Instance);

    /// <summary>Every cluster this app holds, for the project switch — every
    /// key but this cluster's own, each of which opens its own window.</summary>
    private IReadOnlyList<ProjectSwitcherEntry> _switchable = [];

    /// <summary>The opened cluster's own namespaces, the header's All-namespaces
    /// filter options — fetched after the context, a denied read degrading to
    /// the filter being absent.</summary>
    private IReadOnlyList<HeaderChoiceOption> _namespaceOptions = [];

    /// <summary>This window's modal stack — the modals plus the kind
    /// popup, one region for all.</summary>
    private readonly ObservedState<long> _overlaysRegion = new(0);

    /// <summary>The cluster tree's own region: expanded branches, kind
    /// filter, the connection's connectivity.</summary>
    private readonly ObservedState<long> _treeRegion = new(0);

    /// <summary>Log-tabs strip region — the per-tab role indicators
    /// (primary-log accent dot, dropped-lines ⚠).</summary>
    private readonly ObservedState<long> _logTabsRegion = new(0);

    /// <summary>The selected log tab's view region — a non-selected tab's
    /// stream keeps filling its own buffer regardless.</summary>
    private readonly ObservedState<long> _logRegion = new(0);

    /// <summary>Terminal-tabs strip's region — distinct from _logTabsRegion,
    /// since a terminal tab has no role indicators or primary concept.</summary>
    private readonly ObservedState<long> _terminalTabsRegion = new(0);

    /// <summary>The selected terminal tab's view region.</summary>
    private readonly ObservedState<long> _terminalsRegion = new(0);

    /// <summary>The bottom dock's analysis face — drawn only while a
    /// dashboard asked the assistant a question.</summary>
    private readonly ObservedState<long> _analysisRegion = new(0);

    /// <summary>
    /// Every failure the watch has gathered since the conversation opened,
    /// each with the watch it was heard on.
    /// </summary>
    private readonly ObservedState<ImmutableList<HeardFailure>> _failuresHeard =
        new(ImmutableList<HeardFailure>.Empty);

    /// <summary>How far the grace catch-up sweep for failures
    /// looks.</summary>
    private DateTimeOffset _failuresGatheredUntil = DateTimeOffset.MinValue;

    /// <summary>
    /// Keyed by (tab, slot): one instance per resource tab per slot,
    /// built on demand and kept, so a filter, sort, scroll, or edit
    /// survives a tab switch.
    /// </summary>
    private readonly Dictionary<(ClusterTab Tab, int Slot), RenderFragment<long>> _panels = [];

    /// <summary>This window's Window top-menu listing.</summary>
    private IReadOnlyList<MainWindowToolWindow> _toolWindows = [];

    /// <summary>Whether the open editor group was empty before the last
    /// drain.</summary>
    private bool _editorWasEmpty = true;

    /// <summary>The open kind-switcher popup's faces, while one is open.</summary>
    private IReadOnlyList<PopupCell> _kindCells = [];

    /// <summary>Open terminal tabs, in the strip's order.</summary>
    private readonly List<TerminalTab> _terminals = [];
    /// <summary>
    /// The terminal strip's tab faces, kept apart from the log strip's so redrawing one strip
    /// leaves the other alone.
    /// </summary>
    private IReadOnlyList<HeaderTabItem> _terminalTabItems = [];

    /// <summary>Awaits a started operation, reports its failure, then
    /// redraws.</summary>
    private async Task DrawAfterAsync(Task started)
    {
        // The try spans only the await, so a failed operation is reported and the screen is still
        // redrawn afterwards; without the catch a fault would skip the redraw and leave busy or
        // progress faces stuck.
        try
        {
            await started;
        }
        catch (Exception ex)
        {
            await DispatchExceptionAsync(ex);
        }

        // The redraw is marshalled through InvokeAsync because the awaited operation may resume
        // off the renderer's synchronization context.
        await InvokeAsync(DrawAll);
    }

    /// <summary>A dashboard being named: a new one, or one being renamed.</summary>
    private sealed class DashboardNaming
    {
        /// <summary>
        /// The dashboard as it was when renaming began; the rename form works against this
        /// snapshot. Null while a new dashboard is named.
        /// </summary>
        public DashboardView? Renamed { get; init; }
        /// <summary>
        /// Set while the rename is in flight so the form cannot submit twice.
        /// </summary>
        public bool Busy { get; set; }
        /// <summary>
        /// The reason the last rename was refused; null while none has been.
        /// </summary>
        public string? Refusal { get; set; }
    }

    /// <summary>A dashboard chart being edited.</summary>
    private sealed class DashboardCharting
    {
        /// <summary>
        /// The dashboard tab holding the chart, so the edit redraws and saves against that tab.
        /// </summary>
        public required DashboardTab Tab { get; init; }
        /// <summary>
        /// The chart edited; null while a new one is drawn up.
        /// </summary>
        public DashboardChartView? Chart { get; init; }
        /// <summary>
        /// Set while the chart save is in flight.
        /// </summary>
        public bool Busy { get; set; }
        /// <summary>
        /// Why the last chart save was refused; null while none has been.
        /// </summary>
        public DashboardRefusalKind? Refusal { get; set; }
    }

    /// <summary>Counts each deletion outcome into the running deletion's
    /// progress.</summary>
    private sealed class DeletionProgress : IProgress<ResourceDeletionOutcome>
    {
        /// <summary>
        /// Every outcome reported here lands on the one deletion passed in at construction.
        /// </summary>
        private Deleting _deleting;

        public DeletionProgress(Deleting deleting)
        {
            _deleting = deleting;
        }

        /// <summary>
        /// Each reported outcome counts as one finished deletion whatever its result, so the
        /// progress reaches the total even when some deletions fail; a null count starts at zero.
        /// </summary>
        public void Report(ResourceDeletionOutcome value) =>
            _deleting.Progress.Update(done => done.GetValueOrDefault() + 1);
    }

    /// <summary>
    /// Compared by value, so the header region redraws only when the connection, namespace or
    /// switch list actually changes.
    /// </summary>
    private sealed record TopView(
        ClusterConnection? Connection,
        string? Namespace,
        IReadOnlyList<ProjectSwitcherEntry> Switchable);

    /// <summary>
    /// Held by reference in the status region, so a newly built view always redraws even when its
    /// entries are equal.
    /// </summary>
    private sealed record StatusView(
        IReadOnlyList<StatusBarEntry> Breadcrumb,
        IReadOnlyList<StatusBarEntry> Widgets);

    /// <summary>
    /// The watch token travels with each failure so failures heard on a watch that has since been
    /// cancelled can be told apart from the current one.
    /// </summary>
    internal sealed record HeardFailure(CancellationToken Watch, PodFailureView Failure);
}
