using Jalronor.Sdk.Desktop.Ui.Components.Projects;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Tabs;
using Jalronor.Sdk.Ui.Components.Trees;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Ui.Components.Clusters;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// The frame's regions around the tabs — the header, the status bar, the refusal banner, the
/// resources tree and its toolbar, the log strip — and what the tree opens.
/// </summary>
public sealed partial class ClusterScreen
{
    // The choices of the tree's menu.
    private const string NewDashboardChoice = "new-dashboard";
    private const string RenameDashboardChoice = "rename-dashboard";
    private const string DeleteDashboardChoice = "delete-dashboard";

    /// <summary>The list the switcher offers was last made of; made again only when another list is read.</summary>
    private IReadOnlyList<ClusterContextView>? _switchableOf;

    /// <summary>The header: the cluster and namespace pickers, drawn again only when what they show changes.</summary>
    private void Top(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ObservedRegion<TopView>>(0);
        builder.AddComponentParameter(1, nameof(ObservedRegion<TopView>.State), _topRegion);
        builder.AddComponentParameter(2, nameof(ObservedRegion<TopView>.Delay), TimeSpan.Zero);
        builder.AddComponentParameter(3, nameof(ObservedRegion<TopView>.ChildContent), (RenderFragment<TopView>)ClusterSwitcher);
        builder.CloseComponent();
    }

    /// <summary>The status bar, drawn again only when its breadcrumb or widgets change.</summary>
    private void Status(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ObservedRegion<StatusView>>(0);
        builder.AddComponentParameter(1, nameof(ObservedRegion<StatusView>.State), _statusRegion);
        builder.AddComponentParameter(2, nameof(ObservedRegion<StatusView>.Delay), TimeSpan.Zero);
        builder.AddComponentParameter(3, nameof(ObservedRegion<StatusView>.ChildContent), (RenderFragment<StatusView>)StatusBarOf);
        builder.CloseComponent();
    }

    /// <summary>Why the last switch to another cluster failed, until it is dismissed.</summary>
    private RenderFragment RefusalBanner() => builder =>
    {
        if (_refused is { } refused)
        {
            builder.OpenComponent<ConnectionRefusalBanner>(0);
            builder.AddComponentParameter(1, nameof(ConnectionRefusalBanner.Title), Refusals.Title(refused.Context));
            builder.AddComponentParameter(2, nameof(ConnectionRefusalBanner.Refusal), refused.Refusal);
            builder.AddComponentParameter(3, nameof(ConnectionRefusalBanner.OtherText), (Func<string, string?>)Refusals.Other);
            builder.AddComponentParameter(4, nameof(ConnectionRefusalBanner.Inline), false);
            builder.AddComponentParameter(5, nameof(ConnectionRefusalBanner.OnClose), EventCallback.Factory.Create(this, DismissTheRefusal));
            builder.CloseComponent();
        }
    };

    /// <summary>The resources tool window's buttons: a new resource, a file opened, every branch folded.</summary>
    private RenderFragment TreeActions => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "id", TheNewResource);
        builder.AddAttribute(2, "class", TheNewResource);
        builder.OpenComponent<ToolbarButton>(3);
        builder.AddComponentParameter(4, nameof(ToolbarButton.AdditionalAttributes), new Dictionary<string, object> { ["data-action"] = "new-resource" });
        builder.AddComponentParameter(5, nameof(ToolbarButton.Icon), "general/add");
        builder.AddComponentParameter(6, nameof(ToolbarButton.Label), (string)Text["Cluster_NewResource"]);
        builder.AddComponentParameter(7, nameof(ToolbarButton.Shortcut), Keyboard.Write(new KeyShortcut { Key = "N", Command = true }));
        builder.AddComponentParameter(8, nameof(ToolbarButton.TooltipPlacement), TooltipPlacement.Below);
        builder.AddComponentParameter(9, nameof(ToolbarButton.OnClick), EventCallback.Factory.Create(this, OpenTheKindsByTheButton));
        builder.AddComponentReferenceCapture(10, button => _newResource = (ToolbarButton)button);
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenComponent<ToolbarButton>(11);
        builder.AddComponentParameter(12, nameof(ToolbarButton.AdditionalAttributes), new Dictionary<string, object> { ["data-action"] = "open-file" });
        builder.AddComponentParameter(13, nameof(ToolbarButton.Icon), "inline/browse");
        builder.AddComponentParameter(14, nameof(ToolbarButton.Label), (string)Text["Cluster_OpenFile"]);
        builder.AddComponentParameter(15, nameof(ToolbarButton.Unavailable), UnavailableInTheDemo);
        builder.AddComponentParameter(16, nameof(ToolbarButton.TooltipPlacement), TooltipPlacement.Below);
        builder.AddComponentParameter(17, nameof(ToolbarButton.OnClick), EventCallback.Factory.Create(this, OpenFileAsync));
        builder.CloseComponent();
        builder.OpenComponent<ToolbarButton>(18);
        builder.AddComponentParameter(19, nameof(ToolbarButton.AdditionalAttributes), new Dictionary<string, object> { ["data-action"] = "collapse-all" });
        builder.AddComponentParameter(20, nameof(ToolbarButton.Icon), "general/collapseAll");
        builder.AddComponentParameter(21, nameof(ToolbarButton.Label), (string)Text["Cluster_CollapseAll"]);
        builder.AddComponentParameter(22, nameof(ToolbarButton.TooltipPlacement), TooltipPlacement.Below);
        builder.AddComponentParameter(23, nameof(ToolbarButton.OnClick), EventCallback.Factory.Create(this, CollapseAll));
        builder.CloseComponent();
    };

    /// <summary>The resources tree: the fixed entries, the dashboards and the kinds by category, with their counts.</summary>
    private RenderFragment Tree() => builder =>
    {
        builder.OpenComponent<ResourceTree>(0);
        builder.AddComponentParameter(1, nameof(ResourceTree.Items), _tree);
        builder.AddComponentParameter(2, nameof(ResourceTree.Label), (string)Text["Cluster_Resources"]);
        builder.AddComponentParameter(3, nameof(ResourceTree.Kinds), _kinds);
        builder.AddComponentParameter(4, nameof(ResourceTree.Context), CountedContext);
        builder.AddComponentParameter(5, nameof(ResourceTree.Namespace), Session.Namespace);
        builder.AddComponentParameter(6, nameof(ResourceTree.OnActivate), EventCallback.Factory.Create<string>(this, OpenKind));
        builder.AddComponentParameter(7, nameof(ResourceTree.OnMenu), EventCallback.Factory.Create<TreeMenuRequest>(this, OpenTheMenuOfTheTree));
        builder.AddComponentParameter(8, nameof(ResourceTree.Expanded), _expanded);
        builder.AddComponentParameter(9, nameof(ResourceTree.ExpandedChanged), EventCallback.Factory.Create<IReadOnlySet<string>>(this, expanded => Within(Regions.Tree, () => _expanded = expanded)));
        builder.AddComponentParameter(10, nameof(ResourceTree.Selected), _treeSelected);
        builder.AddComponentParameter(11, nameof(ResourceTree.SelectedChanged), EventCallback.Factory.Create<string?>(this, key => Within(Regions.Tree, () => _treeSelected = key)));
        builder.CloseComponent();
    };

    /// <summary>The log tabs' strip, left out while no log is open.</summary>
    private RenderFragment LogStrip() => builder =>
    {
        if (_logs.Count > 0)
        {
            builder.OpenComponent<HeaderTabs>(0);
            builder.AddComponentParameter(1, nameof(HeaderTabs.Label), (string)Text["Cluster_Logs_Tabs"]);
            builder.AddComponentParameter(2, nameof(HeaderTabs.Tabs), LogTabs);
            builder.AddComponentParameter(3, nameof(HeaderTabs.Selected), _log?.Key);
            builder.AddComponentParameter(4, nameof(HeaderTabs.SelectedChanged), EventCallback.Factory.Create<string>(this, SelectLog));
            builder.AddComponentParameter(5, nameof(HeaderTabs.OnClose), EventCallback.Factory.Create<string>(this, CloseLogAsync));
            builder.AddComponentReferenceCapture(6, strip => _logTabs = (HeaderTabs)strip);
            builder.CloseComponent();
        }
    };

    /// <summary>The fixed leaf the cluster overview opens from.</summary>
    private TreeItem OverviewLeaf => new() { Key = TheOverview, Label = Text["Cluster_Overview"], Icon = "toolwindow/profiler" };

    /// <summary>The dashboards saved, under one branch.</summary>
    private TreeItem DashboardsBranch => new()
    {
        Key = TheDashboards,
        Label = Text["Cluster_Dashboards"],
        Icon = DashboardTab.TheIcon,
        Children = [.. _dashboards.Select(dashboard => new TreeItem { Key = TheDashboardPrefix + dashboard.Id.ToString("D"), Label = dashboard.Name, Icon = DashboardTab.TheIcon })],
    };

    /// <summary>The dashboard a tree key names, if it names one.</summary>
    private DashboardView? DashboardOfTheTree(string key) =>
        key.StartsWith(TheDashboardPrefix, StringComparison.Ordinal)
            ? _dashboards.FirstOrDefault(dashboard => TheDashboardPrefix + dashboard.Id.ToString("D") == key)
            : null;

    /// <summary>What activating an entry of the tree opens: a fixed page, a dashboard, or a kind's list.</summary>
    private void OpenKind(string key)
    {
        switch (key)
        {
            case TheOverview:
                OpenOverview();
                return;
            case TheTopology:
                OpenTopology();
                return;
            case TheTimeline:
                OpenTimeline();
                return;
        }

        if (DashboardOfTheTree(key) is { } dashboard)
        {
            OpenDashboard(dashboard);
        }
        else if (_kinds.FirstOrDefault(kind => kind.Name == key) is { } kind)
        {
            OpenKind(kind);
        }
    }

    /// <summary>The kind's list: the tab already open, else a new one that starts following it.</summary>
    private ResourceTab OpenKind(ResourceKindView kind)
    {
        if (Tabs.OfType<ResourceTab>().FirstOrDefault(tab => tab.Kind.Name == kind.Name) is { } open)
        {
            SelectTab(open);
            return open;
        }

        var tab = new ResourceTab { Kind = kind, Names = this };
        _editor.Open(tab);
        Follow(tab);
        return tab;
    }

    /// <summary>The overview tab: the one open, else a new one read at once.</summary>
    private void OpenOverview()
    {
        if (Tabs.OfType<OverviewTab>().FirstOrDefault() is { } open)
        {
            SelectTab(open);
            return;
        }

        var tab = new OverviewTab { Kind = TheKindOfTheNodes, Names = this };
        _editor.Open(tab);
        Watch(tab);
    }

    /// <summary>A dashboard's tab: the one open, else a new one whose charts are read at once.</summary>
    private DashboardTab OpenDashboard(DashboardView dashboard)
    {
        if (Tabs.OfType<DashboardTab>().FirstOrDefault(tab => tab.Dashboard.Id == dashboard.Id) is { } open)
        {
            SelectTab(open);
            return open;
        }

        var tab = new DashboardTab { Kind = TheKindOfTheNodes, Names = this, Dashboard = dashboard };
        _editor.Open(tab);
        Watch(tab);
        return tab;
    }

    /// <summary>Brings an open tab forward, in the group that holds it.</summary>
    private void SelectTab(ClusterTab tab)
    {
        for (var group = 0; group < _editor.Groups.Count; group++)
        {
            if (_editor.Groups[group].IndexOf(tab.Key) >= 0)
            {
                _editor.Focus(group);
                break;
            }
        }

        _editor.Open(tab);
    }

    private void RevealOverview()
    {
        Show("resources");
        OpenOverview();
        _treeSelected = TheOverview;
    }

    /// <summary>The kind's list, with its branch of the tree unfolded and its entry chosen.</summary>
    private void RevealKind(string name)
    {
        Show("resources");
        if (_kinds.FirstOrDefault(kind => kind.Name == name) is not { } kind)
        {
            return;
        }

        _expanded = new HashSet<string>(_expanded, StringComparer.Ordinal) { BranchOf(kind.Category) };
        OpenKind(kind);
        _treeSelected = name;
    }

    private void RevealDashboard(DashboardTab tab)
    {
        Show("resources");
        _expanded = new HashSet<string>(_expanded, StringComparer.Ordinal) { TheDashboards };
        SelectTab(tab);
        _treeSelected = TheDashboardPrefix + tab.Dashboard.Id.ToString("D");
    }

    private void RevealResource(ManifestTab tab) => RevealResource(tab.Kind, tab.Namespace, tab.Name);

    /// <summary>The list of the resource's kind, filtered down to the resource.</summary>
    private void RevealResource(ResourceKindView kind, string? @namespace, string name)
    {
        RevealKind(kind.Name);
        if (Tabs.OfType<ResourceTab>().FirstOrDefault(tab => tab.Kind.Name == kind.Name) is { } list)
        {
            FilterTheRows(list, name);
            // The filter draws only its tab; the kind revealed above is drawn as at the kind level.
            Only(Regions.All);
        }
    }

    /// <summary>The kind a resource is of: the one the cluster lists, else a custom one made from the resource.</summary>
    private ResourceKindView KindOf(ResourceIdentity resource) =>
        _kinds.FirstOrDefault(kind => kind.ManifestKind == resource.Kind && kind.ApiVersion == resource.ApiVersion)
        ?? _kinds.FirstOrDefault(kind => kind.ManifestKind == resource.Kind)
        ?? new ResourceKindView
        {
            Name = resource.Kind,
            Group = resource.ApiVersion.Contains('/') ? resource.ApiVersion[..resource.ApiVersion.IndexOf('/')] : string.Empty,
            IsCustom = true,
            Category = ResourceCategory.Custom,
            IsNamespaced = resource.Namespace is not null,
            ApiVersion = resource.ApiVersion,
            ManifestKind = resource.Kind,
        };

    /// <summary>What a change of the open tabs does: the tabs in view are shown, the ones closed let go, the session kept.</summary>
    private void EditorChanged(object? sender, EventArgs e)
    {
        var before = _open;
        _tabs = null;
        _open = [.. Tabs];

        foreach (var gone in before.Where(tab => !_open.Contains(tab)))
        {
            switch (gone)
            {
                case ResourceTab list: Stop(list); break;
                case ManifestTab manifest: StopReading(manifest); break;
                case OverviewTab overview: StopWatching(overview); break;
                case MetricsTab metrics: StopWatching(metrics); break;
                case TopologyTab topology: StopWatching(topology); break;
                case TimelineTab timeline: StopWatching(timeline); break;
                case DashboardTab dashboard: StopWatching(dashboard); break;
            }
        }

        ShowTheTablesInView();
        KeepTheSession();
        Draw(Regions.Center | Regions.Status);
    }

    /// <summary>Every cluster but the open one, for the header's switcher.</summary>
    private IReadOnlyList<ProjectSwitcherEntry> Switchable
    {
        get
        {
            if (!ReferenceEquals(_switchableOf, _contexts))
            {
                _switchableOf = _contexts;
                _switchable = [.. _contexts.Select(context => new ProjectSwitcherEntry
                {
                    Key = context.Name,
                    Name = context.Name,
                    Initials = context.Initials,
                    Color = context.Colour.ToProjectColor(),
                })];
            }

            return _switchable;
        }
    }

    /// <summary>The breadcrumb's cluster popup: another cluster is switched to.</summary>
    private RenderFragment ClustersOn(ClusterConnection connection, EventCallback close) => builder =>
    {
        builder.OpenComponent<Popup>(0);
        builder.AddComponentParameter(1, nameof(Popup.Cells), (IReadOnlyList<PopupCell>)[.. _contexts.Select(context => new PopupLine
        {
            Key = context.Name,
            Label = context.Name,
            Checked = context.Name == connection.Context,
        })]);
        builder.AddComponentParameter(2, nameof(Popup.Label), (string)Text["Cluster_Clusters"]);
        builder.AddComponentParameter(3, nameof(Popup.Origin), PopupOrigin.Beside(TheContextLevel));
        builder.AddComponentParameter(4, nameof(Popup.OnChoose), EventCallback.Factory.Create<string>(this, async name =>
        {
            await close.InvokeAsync();
            await SwitchAsync(name);
        }));
        builder.AddComponentParameter(5, nameof(Popup.OnClose), close);
        builder.CloseComponent();
    };

    /// <summary>The breadcrumb's namespace popup: every namespace, or one of the cluster's.</summary>
    private RenderFragment NamespacesOn(ClusterConnection connection, EventCallback close) => builder =>
    {
        builder.OpenComponent<Popup>(0);
        builder.AddComponentParameter(1, nameof(Popup.Cells), (IReadOnlyList<PopupCell>)
        [
            new PopupLine { Key = string.Empty, Label = Text["Cluster_AllNamespaces"], Checked = Session.Namespace is null },
            .. connection.Namespaces.Select(name => new PopupLine { Key = name, Label = name, Checked = name == Session.Namespace }),
        ]);
        builder.AddComponentParameter(2, nameof(Popup.Label), (string)Text["Cluster_Namespaces"]);
        builder.AddComponentParameter(3, nameof(Popup.Origin), PopupOrigin.Beside(TheNamespaceLevel));
        builder.AddComponentParameter(4, nameof(Popup.OnChoose), EventCallback.Factory.Create<string>(this, async name =>
        {
            await close.InvokeAsync();
            Use(name.Length == 0 ? null! : name);
        }));
        builder.AddComponentParameter(5, nameof(Popup.OnClose), close);
        builder.CloseComponent();
    };

    /// <summary>The header's namespace choices: the cluster's namespaces.</summary>
    private IReadOnlyList<HeaderChoiceOption> NamespacesOf(ClusterConnection connection) =>
        [.. connection.Namespaces.Select(name => new HeaderChoiceOption { Key = name, Label = name })];

    private void OpenTheMenuOfTheTree(TreeMenuRequest asked) => _treeMenu = (asked.Key, asked.Origin);

    /// <summary>The tree menu's lines for the entry it opened on; none for an entry with no menu.</summary>
    private IReadOnlyList<PopupCell>? TreeMenuCells => _treeMenu?.Key switch
    {
        TheDashboards => [new PopupLine { Key = NewDashboardChoice, Label = Text["Cluster_NewDashboard"] }],
        { } key when DashboardOfTheTree(key) is not null =>
        [
            new PopupLine { Key = RenameDashboardChoice, Label = Text["Cluster_RenameDashboard"] },
            new PopupLine { Key = DeleteDashboardChoice, Label = Text["Cluster_DeleteDashboard"] },
        ],
        _ => null,
    };

    private string TreeMenuLabel => Text["Cluster_TreeMenu"];

    /// <summary>What a line of the tree menu does: a dashboard is named, renamed or asked to be deleted.</summary>
    private void ChooseInTheMenuOfTheTree(string choice)
    {
        var dashboard = _treeMenu is { Key: var key } ? DashboardOfTheTree(key) : null;
        _treeMenu = null;

        switch (choice)
        {
            case NewDashboardChoice:
                _naming = new DashboardNaming();
                break;
            case RenameDashboardChoice when dashboard is not null:
                _naming = new DashboardNaming { Renamed = dashboard };
                break;
            case DeleteDashboardChoice when dashboard is not null:
                _deletingDashboard = dashboard;
                break;
        }
    }

    private void CloseTheMenuOfTheTree() => _treeMenu = null;

    /// <summary>Folds every branch of the tree.</summary>
    private void CollapseAll() => _expanded = new HashSet<string>(StringComparer.Ordinal);
}
