using Jalronor.Sdk.Desktop.Connections;
using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Ui.Components.Editor;
using Jalronor.Sdk.Desktop.Ui.Screens.MainWindow;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Tabs;
using Jalronor.Sdk.Ui.Primitives.Actions;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Contracts.Timeline;
using ZenvoMex.Domain.Sessions;
using ZenvoMex.Domain.Settings;
using ZenvoMex.Ui.Components.Analysis;
using ZenvoMex.Ui.Components.Logs;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// The screen's own state: what it holds between renders, and the names and paces it is built on.
/// </summary>
public sealed partial class ClusterScreen
{
    /// <summary>The script that catches the screen-wide shortcuts before the browser does.</summary>
    private const string Script = "./_content/ZenvoMex.Ui/Screens/Cluster/ClusterScreen.razor.js";

    // Ids of the elements popups open beside, and keys of the status bar's entries.
    private const string TheNewResource = "cluster-new-resource";
    private const string TheServerWidget = "cluster-server";
    private const string TheForwardsWidget = "cluster-forwards";
    private const string TheContextLevel = "context";
    private const string TheNamespaceLevel = "namespace";
    private const string TheKindLevel = "kind";
    private const string TheResourceLevel = "resource";

    // Kinds the screen names, and the keys of the tree's fixed entries.
    private const string ThePods = "Pods";
    private const string TheNodes = "Nodes";
    private const string TheServices = "Services";
    private const string TheDeployments = "Deployments";
    private const string TheOverview = "overview";
    private const string TheTopology = "topology";
    private const string TheTimeline = "timeline";
    private const string TheDashboards = "dashboards";
    private const string TheDashboardPrefix = "dashboard:";

    // Keys of the pod failure notices: one pod's, and a gathered burst's.
    private const string PodFailureKey = "pod-failure:";
    private const string PodFailuresKey = "pod-failures:";

    /// <summary>The nodes' kind: the kind a cluster-wide topology or timeline tab is filed under.</summary>
    private static readonly ResourceKindView TheKindOfTheNodes = new()
    {
        Name = TheNodes,
        Group = string.Empty,
        Category = ResourceCategory.Cluster,
        IsNamespaced = false,
        ApiVersion = "v1",
        ManifestKind = "Node",
    };

    /// <summary>What the history of one workload marks on its chart.</summary>
    private static readonly IReadOnlyList<TimelineEntryKind> TheKindsMarkedOnAWorkload =
    [
        TimelineEntryKind.Event,
        TimelineEntryKind.RolloutStarted,
        TimelineEntryKind.RolloutCompleted,
        TimelineEntryKind.ContainerTerminated,
        TimelineEntryKind.ContainerRestarted,
        TimelineEntryKind.Scaled,
    ];

    /// <summary>The kinds whose rows open the logs of all their pods.</summary>
    private static readonly IReadOnlySet<string> TheWorkloadsOfPods =
        new HashSet<string>(StringComparer.Ordinal) { "Deployments", "StatefulSets", "DaemonSets", "ReplicaSets", "Jobs" };

    /// <summary>The reasons a failed container is started again with, so its previous log may be read.</summary>
    private static readonly IReadOnlySet<string> TheRestartReasons =
        new HashSet<string>(StringComparer.Ordinal) { "CrashLoopBackOff", "Error", "OOMKilled", "BackOff" };

    /// <summary>The parts of a manifest read from the cluster that open folded.</summary>
    private static readonly IReadOnlyList<string> FoldedOnOpen = ["metadata.managedFields"];

    /// <summary>The attributes of the dashboard name field.</summary>
    private static readonly IReadOnlyDictionary<string, object> TheFieldOfTheName =
        new Dictionary<string, object> { ["data-field"] = "dashboard-name", ["maxlength"] = LongestDashboardName };

    /// <summary>How to install the metrics server the usage columns read from.</summary>
    private static readonly Uri MetricsServerGuide = new("https://github.com/kubernetes-sigs/metrics-server#installation");

    /// <summary>How long changes wait to be drawn together.</summary>
    internal static readonly TimeSpan ChangeInterval = TimeSpan.FromMilliseconds(250);

    // How often what is on screen is read again.
    private static readonly TimeSpan UsageInterval = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan TimelineInterval = TimeSpan.FromSeconds(15);
    private static readonly TimeSpan DashboardInterval = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan AnalysisInterval = TimeSpan.FromMinutes(1);

    // How long a wait lasts before a loader shows, and how long a shown loader stays.
    private static readonly TimeSpan LoaderDelay = TimeSpan.FromMilliseconds(300);
    private static readonly TimeSpan ResourceLoaderDelay = TimeSpan.FromMilliseconds(300);
    private static readonly TimeSpan ResourceLoaderMinimum = TimeSpan.FromMilliseconds(500);

    // Failures within a burst are told together; one pod told again within the quiet replaces its notice.
    private static readonly TimeSpan PodFailureBurst = TimeSpan.FromSeconds(10);
    private static readonly TimeSpan PodFailureQuiet = TimeSpan.FromMinutes(1);

    /// <summary>How long a session change waits before it is saved, so a burst of changes is saved once.</summary>
    private static readonly TimeSpan SessionDelay = TimeSpan.FromSeconds(1);

    /// <summary>What a polling region draws: nothing; it only keeps its state fresh.</summary>
    private static readonly RenderFragment<long> NoUsageContent = _ => _ => { };

    private IJSObjectReference? _module;
    private DotNetObjectReference<ClusterScreen>? _self;
    private bool _disposed;
    private bool _opening;
    private bool _slow;
    private string _version = string.Empty;

    // The frame and the fragments handed to its slots, made once.
    private MainWindowFrame? _frame;
    private RenderFragment? _topSlot;
    private RenderFragment? _bannerSlot;
    private RenderFragment? _statusSlot;
    private RenderFragment? _overlaysSlot;
    private RenderFragment<WindowArrangement>? _editorSlot;
    private WindowArrangement? _arranged;
    private RenderFragment<long>? _centerDrawn;
    private RenderFragment<EditorPanel<ClusterTab>>? _panel;
    private StatusBar? _statusBar;
    private (ClusterConnection?, ClusterTab?, long, object?) _statusOf;
    private IReadOnlyList<ClusterTab>? _tabs;
    private Regions? _onlyThese;

    // The logs and terminals on show, and their strips.
    private LogTab? _log;
    private HeaderTabs? _logTabs;
    private LogView? _logView;
    private TerminalTab? _terminal;
    private HeaderTabs? _terminalTabs;

    // The new resource's kind list.
    private ToolbarButton? _newResource;
    private bool _choosingKind;
    private bool _kindsByTheShortcut;
    private string? _kindFirst;
    private SpacedAsk<KindChoices>? _kindsAsk;
    private bool _restoreTheFocusAfterRender;
    private bool _focusTheNewResourceAfterRender;
    private bool _focusTheServerAfterRender;

    // The tree.
    private string? _treeSelected;
    private (string Key, PopupOrigin Origin)? _treeMenu;
    private string? _kindsOf;
    private CancellationTokenSource? _kindsWatch;

    // The pod failures followed.
    private (string Context, string? Namespace)? _failuresOf;
    private CancellationTokenSource? _failuresWatch;
    private (string Gathered, int Count, DateTimeOffset Until)? _failuresTogether;

    // The log choices: kept here until the settings in force change.
    private AppLogOptions? _logChoicesKept;
    private Followed<AppLogOptions>? _logChoicesInForce;

    // The session: owed to disk, and what was restored.
    private ITimer? _pendingSession;
    private TelnerixSession? _unsaved;
    private string? _kept;
    private (string, TelnerixSession?)? _keptOf;
    private string? _restored;
    private bool _restoring;
    private bool _switching;
    private RefusedConnection? _refused;

    // The dialogs, each shown while its state is set.
    private Comparing? _comparing;
    private Deleting? _deleting;
    private Discarding? _discarding;
    private Scaling? _scaling;
    private Bounding? _bounding;
    private Revisioning? _revisioning;
    private Restarting? _restarting;
    private Forwarding? _forwarding;
    private Stopping? _stopping;
    private DashboardNaming? _naming;
    private DashboardCharting? _charting;
    private DashboardView? _deletingDashboard;
    private (DashboardTab, DashboardChartView)? _removingChart;

    // The analysis tool window.
    private ClusterAnalysisView? _analysis;
    private ClusterFindingsDrawing? _findings;
    private bool _analyzing;
    private CancellationTokenSource? _analysisReading;
    private string? _analysisFailure;
    private string? _findingSelected;
    private int? _findingsWidth;
    private bool _ignoredShown;
    private FindingCategory? _findingsCategory;
}
