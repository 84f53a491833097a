using Jalronor.Sdk.Desktop.Sessions;
using ZenvoMex.Application.Layout;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Domain.Sessions;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// The window's session: the open tabs and the namespace, kept after every change and read back
/// when the cluster opens again.
/// </summary>
public sealed partial class ClusterScreen
{
    /// <summary>Where the session owed to disk goes.</summary>
    private string? _unsavedScope;

    /// <summary>Takes the session as it stands now, and saves it once the changes have settled.</summary>
    private void KeepTheSession()
    {
        // Nothing is kept before the cluster's own session has been read back, so an empty window
        // never overwrites it.
        if (_restoring || Session.Connection is not { } connection || _restored != connection.Context)
        {
            return;
        }

        var open = _editor.ToSession();
        var groups = open.Groups.Select(group =>
        {
            var kept = group.Tabs.Select(tab => (Tab: tab, Kept: KeptOf(tab))).Where(pair => pair.Kept is not null).ToList();
            var selected = kept.FirstOrDefault(pair => pair.Tab.Key == group.Selected).Kept?.Key;
            return EditorTabGroup<TelnerixTab>.Of(kept.Select(pair => pair.Kept!), selected);
        });

        _unsaved = new TelnerixSession
        {
            Editor = EditorSession<TelnerixTab>.Of([.. groups], open.FocusedGroup, open.Orientation, open.ToolWindowOpen),
            Namespace = Session.Namespace is { } name ? NamespaceChoice.Named(name) : NamespaceChoice.Every,
        };
        _unsavedScope = TelnerixWindowLayout.ScopeOf(connection.Context);

        _pendingSession?.Dispose();
        _pendingSession = Time.CreateTimer(
            _ => _ = InvokeAsync(() => SaveTheSessionAsync(_leaving.Token)), null, SessionDelay, Timeout.InfiniteTimeSpan);
    }

    /// <summary>Saves the session as it stands now, without waiting for changes to settle.</summary>
    private Task SaveTheSessionNowAsync()
    {
        KeepTheSession();
        _pendingSession?.Dispose();
        _pendingSession = null;
        return SaveTheSessionAsync(CancellationToken.None);
    }

    /// <summary>Saves the session owed, if one is.</summary>
    private async Task SaveTheSessionAsync(CancellationToken cancellationToken)
    {
        if (_unsaved is not { } session || _unsavedScope is not { } scope)
        {
            return;
        }

        _unsaved = null;
        try
        {
            await Dispatcher.SendAsync(new SaveEditorSession<TelnerixSession>(scope, session), cancellationToken);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Left
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            NotifyError(Text["Cluster_Session_Unsaved"], exception.Message);
        }
    }

    /// <summary>What a tab is kept as; nothing for a tab that cannot be opened again.</summary>
    private static TelnerixTab? KeptOf(ClusterTab tab) => tab switch
    {
        ResourceTab list => TelnerixTab.OfKind(list.Kind.Name),
        ManifestTab { IsNew: false } manifest => TelnerixTab.OfResource(manifest.Kind.ApiVersion, manifest.Kind.Name, manifest.Namespace, manifest.Name),
        ManifestTab manifest => new NewManifestSessionTab
        {
            Id = manifest.SessionId,
            Kind = manifest.Kind.Name,
            Yaml = manifest.Yaml,
            Edited = manifest.Edited!,
            File = manifest.File!,
            FileName = manifest.FileName!,
        },
        OverviewTab overview => new OverviewSessionTab { ShowsEvents = overview.ShowsEvents },
        MetricsTab metrics => TelnerixTab.OfMetrics(metrics.Kind.Name, metrics.Workload.Namespace, metrics.Workload.Name, metrics.ShowsEvents),
        TopologyTab topology => KeptOf(topology),
        TimelineTab timeline => KeptOf(timeline),
        DashboardTab dashboard => TelnerixTab.OfDashboard(dashboard.Dashboard.Id),
        _ => null,
    };

    /// <summary>A kept tab opened again — once, however many groups hold it; nothing for one that can no longer be.</summary>
    private ClusterTab? Reopen(TelnerixTab kept, Dictionary<string, ClusterTab> reopened, bool inView)
    {
        if (reopened.TryGetValue(kept.Key, out var again))
        {
            return again;
        }

        ClusterTab? tab = kept switch
        {
            KindSessionTab list when KindNamed(list.Kind) is { } kind => ReopenTheList(kind, inView),
            ManifestSessionTab manifest when KindNamed(manifest.Kind) is { } kind => ReopenTheManifest(kind, manifest),
            NewManifestSessionTab drafted when KindNamed(drafted.Kind) is { } kind => new ManifestTab
            {
                Kind = kind,
                Namespace = null!,
                Name = string.Empty,
                IsNew = true,
                SessionId = drafted.Id,
                Yaml = drafted.Yaml,
                Edited = drafted.Edited,
                File = drafted.File,
                FileName = drafted.FileName,
                Names = this,
            },
            OverviewSessionTab overview => Watched(new OverviewTab { Kind = TheKindOfTheNodes, Names = this, ShowsEvents = overview.ShowsEvents }),
            MetricsSessionTab metrics when KindNamed(metrics.Kind) is { } kind => Watched(new MetricsTab
            {
                Kind = kind,
                Names = this,
                ShowsEvents = metrics.ShowsEvents,
                Workload = new WorkloadReference { Kind = kind.ManifestKind, Namespace = metrics.Namespace, Name = metrics.Name },
            }),
            TopologySessionTab topology => Reopen(topology),
            TimelineSessionTab timeline => Reopen(timeline),
            DashboardSessionTab board when _dashboards.FirstOrDefault(dashboard => dashboard.Id == board.Dashboard) is { } dashboard =>
                Watched(new DashboardTab { Kind = TheKindOfTheNodes, Names = this, Dashboard = dashboard }),
            _ => null,
        };

        if (tab is not null)
        {
            reopened[kept.Key] = tab;
        }

        return tab;
    }

    private ResourceKindView? KindNamed(string name) =>
        _kinds.FirstOrDefault(kind => kind.Name == name) ?? _kinds.FirstOrDefault(kind => kind.ManifestKind == name);

    /// <summary>A kind's list: followed at once when it is in view, on its first showing otherwise.</summary>
    private ResourceTab ReopenTheList(ResourceKindView kind, bool inView)
    {
        var tab = new ResourceTab { Kind = kind, Names = this, FollowDeferred = !inView };
        if (inView)
        {
            Follow(tab);
        }

        return tab;
    }

    private ManifestTab ReopenTheManifest(ResourceKindView kind, ManifestSessionTab kept)
    {
        var tab = new ManifestTab { Kind = kind, Namespace = kept.Namespace!, Name = kept.Name, Names = this };
        Read(tab);
        return tab;
    }

    private OverviewTab Watched(OverviewTab tab)
    {
        Watch(tab);
        return tab;
    }

    private MetricsTab Watched(MetricsTab tab)
    {
        Watch(tab);
        return tab;
    }

    private DashboardTab Watched(DashboardTab tab)
    {
        Watch(tab);
        return tab;
    }
}
