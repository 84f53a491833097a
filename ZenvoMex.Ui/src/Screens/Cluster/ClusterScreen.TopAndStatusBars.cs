/*
 * Renders the top-bar cluster and namespace pickers and the status bar, each from a view record
 * passed in. The cluster switcher draws nothing without a connection. Otherwise it lists
 * switchable clusters keyed by context and offers namespaces with an "all" choice. Picks go to
 * SwitchAsync, CloseAsync and Use. The status bar captures its component reference into
 * _statusBar, then adds the content made by After from FocusTheServerDueAsync.
 */
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Terminals;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Ui.Components.Overlays;
using ZenvoMex.Ui.Components.Metrics;
using Jalronor.Sdk.Ui.Components.Feedback;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Ui.Components;
using ZenvoMex.Ui.Components.Analysis;
using ZenvoMex.Ui.Components.Shell;
using ZenvoMex.Ui.Components.Dashboards;
using Jalronor.Sdk.Desktop.Ui;
using Microsoft.AspNetCore.Components;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// Audit the general configuration of a cluster and the deployment
/// state of its apps
/// </summary>
public sealed partial class ClusterScreen : ComponentBase, IAsyncDisposable,
    IHandleEvent, IClusterTabNames
{
    /// <summary>
    /// All values come from the TopView argument, so the fragment reads no other screen state for
    /// its connection or namespace.
    /// </summary>
    private RenderFragment ClusterSwitcher(TopView shown) => builder =>
    {
        ClusterConnection? connection = shown.Connection;

        // With no connection, the fragment adds no frames and the header stays empty.
        if (connection is not null)
        {
            builder.OpenComponent<ProjectSwitcher>(14);
            // The context string serves as both the displayed name and the Current key, so it must
            // match an entry in Switchable for the current cluster to be marked.
            builder.AddComponentParameter(15, "Name", connection.Context);
            builder.AddComponentParameter(16, "Initials", connection.Initials);
            builder.AddComponentParameter(17, "Color", ColourOf(connection));
            builder.AddComponentParameter(18, "Title", (string)Text["Cluster_Clusters"]);
            builder.AddComponentParameter(19, "Projects",
                shown.Switchable);
            builder.AddComponentParameter(20, "Current", connection.Context);
            builder.AddComponentParameter(21, "CloseLabel", (string)Text["Cluster_CloseCluster"]);
            // The chosen context string goes straight to SwitchAsync.
            builder.AddComponentParameter(22, "OnChoose", EventCallback.Factory.Create<string>(this, SwitchAsync));
            builder.AddComponentParameter(23, "OnCloseCurrent", EventCallback.Factory.Create(this, CloseAsync));
            builder.CloseComponent();
            builder.AddMarkupContent(24, "\r\n                ");
            builder.OpenComponent<HeaderChoice>(25);
            builder.AddComponentParameter(26, "Title", (string)Text["Cluster_Namespaces"]);
            // NoneLabel names the no-selection choice, which stands for all namespaces.
            builder.AddComponentParameter(27, "Options", NamespacesOf(connection));
            builder.AddComponentParameter(28, "Selected", shown.Namespace);
            builder.AddComponentParameter(29, "NoneLabel", (string)Text["Cluster_AllNamespaces"]);
            // Partial and its hint let the picker show that the namespace list may be incomplete.
            builder.AddComponentParameter(30, "Partial", connection.NamespacesArePartial);
            builder.AddComponentParameter(31, "PartialHint", (string)Text["Cluster_NamespacesPartial"]);
            // A namespace pick is handed to Use as a string.
            builder.AddComponentParameter(32, "SelectedChanged", EventCallback.Factory.Create<string>(this, Use));
            builder.CloseComponent();
        }
    };

    private RenderFragment StatusBarOf(StatusView shown) => builder =>
    {
        builder.AddMarkupContent(43, "\r\n            ");
        builder.OpenComponent<StatusBar>(44);
        builder.AddComponentParameter(45, "Breadcrumb", shown.Breadcrumb);
        builder.AddComponentParameter(46, "Label", (string)Text["Cluster_Breadcrumb"]);
        builder.AddComponentParameter(47, "Widgets", shown.Widgets);
        // The captured reference is written to _statusBar each time the bar is rendered.
        builder.AddComponentReferenceCapture(48, bar => _statusBar = (StatusBar)bar);
        builder.CloseComponent();
        builder.AddMarkupContent(49, "\r\n            ");
        // This content is added after the bar, so it renders once the bar's frames are in place.
        builder.AddContent(50, After(FocusTheServerDueAsync));
        builder.AddMarkupContent(51, "\r\n        ");
    };
}
