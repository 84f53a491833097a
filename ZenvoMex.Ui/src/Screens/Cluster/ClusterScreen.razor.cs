/*
 * Drives the cluster explorer screen: it builds the status bar and popups from the session's
 * current connection and the selected tab, handles keyboard shortcuts sent in from script, and
 * applies history and overview tab choices followed by a redraw. On initialisation it hooks
 * session and editor change events, follows port forwards and log settings until the screen is
 * left, and lays out the resource kind tree. Teardown goes through Leave, which unhooks those
 * events, saves any unsaved session, cancels _leaving and stops every watch, log and terminal.
 * Much of the work runs through helpers kept in other parts of this partial class.
 */
using System.Globalization;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Ui;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Desktop.Ui.Components.Help;
using Jalronor.Sdk.Desktop.Ui.Components.Projects;
using Jalronor.Sdk.Desktop.Ui.Components.Updates;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Tables;
using Jalronor.Sdk.Ui.Components.Tabs;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using ZenvoMex.Application.Forwarding;
using ZenvoMex.Application.Layout;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Contracts.Forwarding;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Settings;
using ZenvoMex.Ui.Components.Clusters;
using ZenvoMex.Ui.Components.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using ResourceKindRows = System.Collections.Generic.IReadOnlyList<ZenvoMex.Contracts.Resources.ResourceKindView>;
using StatusBarEntries = System.Collections.Generic.IReadOnlyList<Jalronor.Sdk.Ui.Components.Shell.StatusBarEntry>;
using StatusBarEntry = Jalronor.Sdk.Ui.Components.Shell.StatusBarEntry;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// Cluster resource explorer.
/// </summary>
[Route("/clusters/{Context}")]
public sealed partial class ClusterScreen : ComponentBase, IAsyncDisposable, IClusterTabNames
{
    /// <summary>
    /// Hands the tab's ReadContext to ChangeTheSourcesAsync, whose callback sends a
    /// SearchPrometheus request for whichever context that helper supplies.
    /// </summary>
    private Task SearchThePrometheusAsync(IHistoryTab tab) =>
        ChangeTheSourcesAsync(tab.ReadContext,
            context => Dispatcher.SendAsync(new SearchPrometheus { Context = context }));

    private Task ChooseTheWindowAsync(IHistoryTab tab, UsageWindow window)
    {
        tab.Window = window;
        // The redraw and the history reload run at the same time; the returned task ends only when
        // both end, and it faults if either one faults.
        return Task.WhenAll(DrawNowAsync(tab), ReadTheHistoryNowAsync(tab));
    }

    private Task ToggleTheSeriesAsync(IHistoryTab tab, string key)
    {
        // Copies the hidden set with ordinal comparison instead of changing it in place, so the
        // tab is handed a new set object.
        HashSet<string> hidden = new(tab.Hidden, StringComparer.Ordinal);

        // Remove returns false only when the key was not hidden, so the key is added instead:
        // "cpu" against {"cpu"} gives {}, and against {} gives {"cpu"}.
        if (!hidden.Remove(key))
        {
            hidden.Add(key);
        }

        tab.Hidden = hidden;
        return DrawNowAsync(tab);
    }

    private Task ShowTheEventsAsync(OverviewTab tab, bool shows)
    {
        tab.ShowsEvents = shows;
        // Unlike the window, sort and series choices in this part, the events choice also calls
        // KeepTheSession before the redraw.
        KeepTheSession();
        return DrawNowAsync(tab);
    }

    private Task OrderTheNodesAsync(OverviewTab tab, TableSort sort)
    {
        tab.Sort = sort;
        return DrawNowAsync(tab);
    }

    /// <summary>
    /// Node manifests are opened by name alone, with a null namespace.
    /// </summary>
    private void OpenTheNode(OverviewTab tab, NodeOverviewView node) =>
        OpenManifest(tab.Kind, null, node.Name);

    /// <summary>
    /// Releases both the live reading and the history reading, then clears the read context and
    /// time as well, so the tab holds no reader or read state afterwards.
    /// </summary>
    private static void StopWatching(OverviewTab tab)
    {
        LetGo(tab.Reading);
        tab.Reading = null;
        LetGo(tab.HistoryReading);
        tab.HistoryReading = null;
        tab.ReadContext = null;
        tab.ReadAt = null;
    }

    internal Stopping Stopping => _stopping;

    /// <summary>
    /// Navigation key of a resource kind category branch.
    /// </summary>
    internal static string BranchOf(ResourceCategory category) => $"category:{category}";

    /// <summary>
    /// Navigation key of a workload group branch.
    /// </summary>
    internal static string BranchOfGroup(string group) => "group:" + group;

    [CascadingParameter] private DesktopHostKind Host { get; set; }

    /// <summary>
    /// Non-null only under the Demo host, where it carries the localised refusal text.
    /// </summary>
    private string? UnavailableInTheDemo =>
        Host == DesktopHostKind.Demo ? Text["Cluster_UnavailableInTheDemo"].Value : null;

    [Inject] private ClusterRefusalTexts Refusals { get; set; } = default!;

    [Inject] private IDispatcher Dispatcher { get; set; } = default!;

    [Inject] private ClusterSession Session { get; set; } = default!;

    [Inject] private ILogger<ClusterScreen> Log { get; set; } = default!;

    [Inject] private NavigationManager Navigation { get; set; } = default!;

    [Inject] private TimeProvider Time { get; set; } = default!;

    [Inject] private IStringLocalizer<ClusterScreen> Text { get; set; } = default!;

    [Inject] private VersionRunning Version { get; set; } = default!;

    [Inject] private IStringLocalizer<App> AppText { get; set; } = default!;

    private string ProductName => AppText["App_ProductName"];

    [Inject] private Keyboard Keyboard { get; set; } = default!;

    [Inject] private Microsoft.JSInterop.IJSRuntime Scripts { get; set; } = default!;

    [Inject] private WindowCopying Copying { get; set; } = default!;

    [Inject] private WindowNotificationCentre Notifications { get; set; } = default!;

    [Inject] private HelpTopics Topics { get; set; } = default!;

    /// <summary>
    /// Copy labels for the port-forward dialog.
    /// </summary>
    [Inject] private IStringLocalizer<ZenvoMex.Ui.Components.Overlays.PortForwardDialog> ForwardText { get; set; } = default!;

    /// <summary>
    /// Precedence is the locally kept choices first, then the latest value from the followed
    /// settings section, then Default; the settings follower in OnInitializedAsync clears
    /// _logChoicesKept, so a new settings value replaces a kept one.
    /// </summary>
    private AppLogOptions LogChoices =>
        _logChoicesKept ?? _logChoicesInForce?.LastOr(AppLogOptions.Default) ?? AppLogOptions.Default;

    private string Scope => TelnerixWindowLayout.ScopeOf(_layoutContext);

    /// <summary>
    /// Flattens the tabs of every editor group, and Distinct drops a tab that sits in several
    /// groups; the list stays cached in _tabs until that field is cleared.
    /// </summary>
    private IReadOnlyList<ClusterTab> Tabs =>
        _tabs ??= [.. _editor.Groups.SelectMany(group => group.Tabs).Distinct()];

    private ClusterTab? Selected => _editor.Focused.SelectedTab;

    private IReadOnlyList<StatusBarEntry> Breadcrumb
    {
        get
        {
            ClusterConnection? connection = Session.Connection;

            // Without a connection the breadcrumb has only the route's context, with no popup.
            if (connection is null)
            {
                return [new StatusBarEntry { Key = TheContextLevel, Text = Context }];
            }

            List<StatusBarEntry> entries =
            [
                new()
                {
                    Key = TheContextLevel,
                    Text = connection.Context,
                    Popup = close => ClustersOn(connection, close),
                },
                new()
                {
                    Key = TheNamespaceLevel,
                    Text = Session.Namespace ?? Text["Cluster_AllNamespaces"],
                    Popup = close => NamespacesOn(connection, close),
                },
            ];

            if (Selected is not { } current)
            {
                return entries;
            }

            // Tabs for files not yet created show only the context and namespace levels.
            if (IsAFileNotCreated(current))
            {
                return entries;
            }

            if (current is OverviewTab)
            {
                entries.Add(new StatusBarEntry { Key = TheKindLevel, Text = Text["Cluster_Overview"], OnClick = EventCallback.Factory.Create(this, RevealOverview) });
                return entries;
            }

            // An unfocused topology or timeline tab shows its label at the kind level and stops; a
            // focused one falls through to the kind entry plus a resource entry below.
            if (current is TopologyTab { Focus: null })
            {
                entries.Add(new StatusBarEntry { Key = TheKindLevel, Text = LabelOf(current), OnClick = EventCallback.Factory.Create(this, RevealTopology) });
                return entries;
            }

            if (current is TimelineTab { Focus: null })
            {
                entries.Add(new StatusBarEntry { Key = TheKindLevel, Text = LabelOf(current), OnClick = EventCallback.Factory.Create(this, RevealTimeline) });
                return entries;
            }

            if (current is DashboardTab dashboard)
            {
                entries.Add(new StatusBarEntry { Key = TheKindLevel, Text = dashboard.Dashboard.Name, OnClick = EventCallback.Factory.Create(this, () => RevealDashboard(dashboard)) });

                return entries;
            }

            // Every other tab gets a kind entry built from current.Kind.Name, followed by at most
            // one resource entry.
            entries.Add(new StatusBarEntry { Key = TheKindLevel, Text = KindLabel(current.Kind.Name), OnClick = EventCallback.Factory.Create(this, () => RevealKind(current.Kind.Name)) });

            // New manifest tabs stop at the kind level; only saved manifests add their name.
            if (current is ManifestTab { IsNew: false } resource)
            {
                entries.Add(new StatusBarEntry { Key = TheResourceLevel, Text = resource.Name, OnClick = EventCallback.Factory.Create(this, () => RevealResource(resource)) });
            }
            else if (current is MetricsTab metrics)
            {
                entries.Add(new StatusBarEntry { Key = TheResourceLevel, Text = Text["Cluster_Metrics", metrics.Workload.Name], OnClick = EventCallback.Factory.Create(this, () => RevealResource(metrics.Kind, metrics.Workload.Namespace, metrics.Workload.Name)) });
            }
            else if (current is TopologyTab { Focus: { } topologyFocus })
            {
                entries.Add(new StatusBarEntry { Key = TheResourceLevel, Text = LabelOf(current), OnClick = EventCallback.Factory.Create(this, () => RevealResource(current.Kind, topologyFocus.Namespace, topologyFocus.Name)) });
            }
            else if (current is TimelineTab { Focus: { } timelineFocus })
            {
                entries.Add(new StatusBarEntry { Key = TheResourceLevel, Text = LabelOf(current), OnClick = EventCallback.Factory.Create(this, () => RevealResource(current.Kind, timelineFocus.Namespace, timelineFocus.Name)) });
            }

            return entries;
        }
    }

    /// <summary>
    /// Returns null when disconnected, and ServerWidget passes this value as its Popup.
    /// </summary>
    private RenderFragment<EventCallback>? ServerPopupOf
    {
        get
        {
            ClusterConnection? connection = Session.Connection;

            // The connection is captured when the property is read, so the popup shows that
            // connection's details even if Session.Connection changes before it renders.
            return connection is null ? null : close => builder =>
            {
                // The sequence numbers are fixed per call site, as RenderTreeBuilder needs them to
                // stay constant across renders.
                builder.OpenComponent<ServerPopup>(0);
                builder.AddComponentParameter(1, nameof(ServerPopup.Server), connection.Server);
                builder.AddComponentParameter(2, nameof(ServerPopup.Version), connection.Version);
                builder.AddComponentParameter(3, nameof(ServerPopup.Platform), connection.Platform);
                builder.AddComponentParameter(4, nameof(ServerPopup.BuildDate), connection.BuildDate);
                // The popup is closed before the screen moves to the node kind.
                builder.AddComponentParameter(5, nameof(ServerPopup.OnOpenNodes), EventCallback.Factory.Create(this, async () => { await close.InvokeAsync(); RevealKind(TheNodes); }));
                builder.AddComponentParameter(6, nameof(ServerPopup.OnDismiss), close);
                builder.AddComponentParameter(7, nameof(ServerPopup.Origin), PopupOrigin.Beside(TheServerWidget));
                builder.CloseComponent();
            };
        }
    }

    /// <summary>
    /// Forward widgets come first and the server widget always comes last: with no forwards the
    /// result is [server]; with forwards it is [forwards, server], since ForwardWidgets yields at
    /// most one entry.
    /// </summary>
    private StatusBarEntries Widgets
    {
        get
        {
            StatusBarEntries forwards = ForwardWidgets;
            int index = 0;
            StatusBarEntry[] widgets = new StatusBarEntry[1 + forwards.Count];

            foreach (StatusBarEntry widget in forwards)
            {
                widgets[index] = widget;
                index++;
            }

            widgets[index] = ServerWidget;
            return widgets;
        }
    }

    private StatusBarEntry ServerWidget => new()
    {
        Key = TheServerWidget,
        Text = Widget,
        Popup = ServerPopupOf,
    };

    private StatusBarEntries ForwardWidgets
    {
        get
        {
            IReadOnlyList<ActivePortForward> forwards = Forwards;

            if (forwards.Count == 0)
            {
                return [];
            }

            return
            [
                new()
                {
                    // A count of one uses the singular text; other counts are formatted with N0 in
                    // the current culture, so 1200 shows as "1,200" under en-US.
                    Key = TheForwardsWidget,
                    Text = forwards.Count == 1 ? Text["Cluster_Forwards_One"] : Text["Cluster_Forwards", forwards.Count.ToString("N0", CultureInfo.CurrentCulture)],
                    Popup = close => builder =>
                    {
                        builder.OpenComponent<PortForwardsPopup>(0);
                        // Forwards is read when the popup renders, not when the widget is built,
                        // so the list reflects forwards at render time.
                        builder.AddComponentParameter(1, nameof(PortForwardsPopup.Forwards), Forwards);
                        builder.AddComponentParameter(2, nameof(PortForwardsPopup.OnOpen), EventCallback.Factory.Create<ActivePortForward>(this, async forward =>
                        {
                            await close.InvokeAsync();
                            await OpenInTheBrowserAsync(forward);
                        }));
                        builder.AddComponentParameter(3, nameof(PortForwardsPopup.OnStop), EventCallback.Factory.Create<ActivePortForward>(this, StopFromTheWidgetAsync));
                        builder.AddComponentParameter(4, nameof(PortForwardsPopup.OnDismiss), close);
                        builder.AddComponentParameter(5, nameof(PortForwardsPopup.Origin), PopupOrigin.Beside(TheForwardsWidget));
                        builder.CloseComponent();
                    },
                },
            ];
        }
    }

    private async Task StopFromTheWidgetAsync(ActivePortForward forward)
    {
        // otherForwards becomes true if any forward with a different Id exists; focus moves to the
        // server widget only when the stopped forward was the last one, because ForwardWidgets
        // builds no entry when no forwards remain.
        bool otherForwards = false;

        foreach (ActivePortForward other in Forwards)
        {
            otherForwards |= other.Id != forward.Id;
        }

        _focusTheServerAfterRender = !otherForwards;

        try
        {
            // Sent with the _leaving token, so leaving the screen cancels the request.
            await Dispatcher.SendAsync(new StopPortForward { Forward = forward.Id }, _leaving.Token);
        }
        catch
        {
            // On failure the focus request is withdrawn, and the exception still propagates.
            _focusTheServerAfterRender = false;
            throw;
        }
    }

    private string Widget
    {
        get
        {
            ClusterConnection? connection = Session.Connection;

            // Empty text while disconnected; otherwise the localised version label.
            return connection is null ? string.Empty : Text["Cluster_Version", connection.Version];
        }
    }

    /// <summary>
    /// Relative address of a cluster.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="context" /> is null.</exception>
    public static string AddressOf(string context)
    {
        ArgumentNullException.ThrowIfNull(context);
        // EscapeDataString percent-encodes the whole context, so "a/b c" becomes
        // "clusters/a%2Fb%20c"; the result has no leading slash.
        return "clusters/" + Uri.EscapeDataString(context);
    }

    /// <summary>
    /// Workload logs and plain logs use different title texts, both filled with the log's title and
    /// namespace.
    /// </summary>
    private IReadOnlyList<HeaderTabItem> LogTabs =>
        ItemsOf(_logs, log => log.Key, log => new HeaderTabItem
            {
                Key = log.Key,
                Label = log.Title,
                Title = log.IsWorkload ? Text["Cluster_Logs_WorkloadTitle", log.Title, log.Namespace] : Text["Cluster_Logs_Title", log.Title, log.Namespace],
            }, ref _logTabItems);

    /// <summary>
    /// Reuses the held array when the count and every key match in order under ordinal comparison;
    /// otherwise it rebuilds all items and stores them in held. Held keys [a, b] against tabs [a,
    /// c] cause a rebuild. Only keys are compared, so a changed title under an unchanged key keeps
    /// the old item.
    /// </summary>
    private static IReadOnlyList<HeaderTabItem> ItemsOf<TTab>(List<TTab> tabs, Func<TTab, string> key, Func<TTab, HeaderTabItem> item, ref IReadOnlyList<HeaderTabItem> held)
    {
        bool same = held.Count == tabs.Count;

        for (int index = 0; same && index < tabs.Count; index++)
        {
            same = string.Equals(held[index].Key, key(tabs[index]), StringComparison.Ordinal);
        }

        if (same)
        {
            return held;
        }

        HeaderTabItem[] items = new HeaderTabItem[tabs.Count];

        for (int index = 0; index < items.Length; index++)
        {
            items[index] = item(tabs[index]);
        }

        held = items;
        return items;
    }

    [JSInvokable]
    public async Task Press(KeyboardEventArgs key)
    {
        ArgumentNullException.ThrowIfNull(key);

        // Key presses are ignored while there is no connection.
        if (Session.Connection is null)
        {
            return;
        }

        // The open shortcut opens a file and redraws everything; the create shortcut only opens
        // the kinds chooser and redraws the overlays region.
        if (Keyboard.Opens(key))
        {
            await OpenFileAsync();
            DrawAll();
            return;
        }

        if (!Keyboard.Creates(key))
        {
            return;
        }

        // Only when the chooser is not already open is it marked as opened by the shortcut, with
        // the script module's "remember" called first.
        if (!_choosingKind)
        {
            _kindsByTheShortcut = true;

            if (_module is not null)
            {
                await _module.InvokeVoidAsync("remember");
            }
        }

        OpenTheKinds();
        Draw(Regions.Overlays);
    }

    public async ValueTask DisposeAsync()
    {
        // _disposed is set before anything else, and Leave then runs its teardown.
        _disposed = true;
        Leave();

        if (_module is not null)
        {
            try
            {
                // The module is asked to "stop" and is then disposed; a JSDisconnectedException
                // from either call is swallowed, and the module reference is still cleared.
                await _module.InvokeVoidAsync("stop");
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }

            _module = null;
        }

        _self?.Dispose();
        _self = null;
    }

    /// <summary>
    /// The linked source is cancelled when _leaving is cancelled; the caller owns it and disposes
    /// it.
    /// </summary>
    private CancellationTokenSource WhileHere() => CancellationTokenSource.CreateLinkedTokenSource(_leaving.Token);

    private void Leave()
    {
        // Unhooks the change handlers first, so no redraw is triggered by the teardown that
        // follows.
        Session.Changed -= Redraw;
        _editor.Changed -= EditorChanged;
        _pendingSession?.Dispose();
        _pendingSession = null;
        _kindsAsk?.Dispose();

        if (_unsaved is not null)
        {
            // Pending unsaved state is saved with CancellationToken.None, so cancelling _leaving
            // just after does not cancel the save through that token.
            SaveTheSessionAsync(CancellationToken.None);
        }

        // Cancelling _leaving ends the port-forward and settings follows started in
        // OnInitializedAsync, along with every source made by WhileHere.
        _leaving.Cancel();
        StopEveryWatch();
        StopAnalyzing();
        StopFollowingTheKinds();
        StopFollowingTheFailures();
        CloseTheNoticesOfThePods();
        StopEveryLog();
        CloseEveryTerminalAsync();

        foreach (ManifestTab tab in Tabs.OfType<ManifestTab>())
        {
            StopReading(tab);
        }
    }

    private static ProjectColor ColourOf(ClusterConnection connection) => connection.Colour.ToProjectColor();

    protected override async Task OnInitializedAsync()
    {
        // _opening is true only when the session has not yet shown its first screen.
        _opening = !Session.FirstScreenShown;
        MakeTheRegions();
        Session.Changed += Redraw;
        _editor.Changed += EditorChanged;
        // The layout scope starts as the route's context.
        _layoutContext = Context;
        _version = await VersionRunningAsync();
        CancellationToken cancellationToken = _leaving.Token;
        Dispatcher.FollowAsync(new WatchPortForwards(), told => InvokeAsync(() => TakeTheForwards(told)), Log, _ => Task.CompletedTask, cancellationToken);
        // When the settings section changes, the kept choices are cleared so that LogChoices falls
        // back to the latest followed value.
        _logChoicesInForce = Dispatcher.Follow(new WatchDesktopSettingsSection<AppLogOptions>(), _ => InvokeAsync(() => _logChoicesKept = null), Log, _ => Task.CompletedTask, cancellationToken);
        // The first kind listing has no context; the layout query then arranges it, and its layout
        // is stored by Know.
        Know(await LaidOutAsync(await Dispatcher.QueryAsync(new ListResourceKinds()), CancellationToken.None));
        await KnowTheDashboardsAsync();
        DrawAll();
    }

    private async Task<string> VersionRunningAsync()
    {
        try
        {
            // Cancellation while reading the version yields null instead of throwing.
            return await Version.ReadAsync(_leaving.Token);
        }
        catch (OperationCanceledException)
        {
            return null!;
        }
    }

    private Task<ResourceKindsLayout> LaidOutAsync(ResourceKindRows kinds, CancellationToken cancellationToken) =>
        Dispatcher.QueryAsync(new LayResourceKinds { Kinds = kinds, Before = _known }, cancellationToken);

    private void Know(ResourceKindsLayout known)
    {
        _known = known;
        _kinds = known.Kinds;
        // The tree always starts with the overview, topology and timeline leaves and the
        // dashboards branch, followed by the layout's branches.
        _tree = [OverviewLeaf, TopologyLeaf, TimelineLeaf, DashboardsBranch, .. known.Branches];
    }

    private async Task KnowTheKindsOfAsync(string context)
    {
        // Asking again for the same context does nothing, so the kinds are not queried twice and
        // the watch is not restarted.
        if (_kindsOf == context)
        {
            return;
        }

        StopFollowingTheKinds();
        // The context is recorded before the awaits, so a second call for the same context made
        // while this one is waiting returns at once.
        _kindsOf = context;
        Know(await LaidOutAsync(await Dispatcher.QueryAsync(new ListResourceKinds { Context = context }), CancellationToken.None));
        // The new kinds watch is linked to _leaving and stored in _kindsWatch.
        FollowTheKindsAsync(context, (_kindsWatch = WhileHere()).Token);
    }
}
