using System.Collections.Immutable;
using Jalronor.Sdk.Application.Operations;
using Jalronor.Sdk.Desktop.Ui.Operations;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Kit;
using Jalronor.Sdk.Ui.Components.Analysis;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Terminals;
using Jalronor.Sdk.Ui.Components.Validation;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Display;
using Jalronor.Sdk.Ui.Primitives.Display.Icons;
using Jalronor.Sdk.Ui.Primitives.Display.Logos;
using Jalronor.Sdk.Ui.Primitives.Tokens;
using ZenvoMex.Application.Autoscalers;
using ZenvoMex.Application.Dashboards;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Application.Triage;
using ZenvoMex.Application.Workloads;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Contracts.Autoscalers;
using ZenvoMex.Contracts.Events;
using ZenvoMex.Contracts.Rbac;
using ZenvoMex.Contracts.ClusterOverview;
using ZenvoMex.Contracts.Treemap;
using ZenvoMex.Contracts.Workloads;
using ZenvoMex.Ui.Components;
using ZenvoMex.Ui.Components.Charts;
using ZenvoMex.Ui.Components.Dashboards;
using ZenvoMex.Application.DesiredState;
using ZenvoMex.Application.DesiredState.Support;
using ZenvoMex.Contracts.DesiredState;
using ZenvoMex.Application.Storage;
using ZenvoMex.Contracts.Storage;
using ZenvoMex.Ui.Components.Manifest;
using ZenvoMex.Ui.Components.Metrics;
using ZenvoMex.Ui.Components.Overlays;
using ZenvoMex.Ui.Components.Pods;
using ZenvoMex.Ui.Components.Rbac;
using ZenvoMex.Ui.Components.Shell;
using ZenvoMex.Ui.Components.Workloads;
using ZenvoMex.Ui.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Screens.Cluster;

public partial class ClusterScreen
{
    /// <summary>
    /// The actions of the dialog that stops the port forwards - keep them
    /// running, or stop them
    /// </summary>
    private RenderFragment StopForwardsActionsOf(Stopping stopping) => builder =>
    {
        // Cancel comes first and keeps the forwards running; only confirm stops them.
        builder.OpenComponent<Button>(379);
        builder.AddComponentParameter(380, "data-action", "cancel");
        builder.AddComponentParameter(381, "Label", (string)Text["Cluster_StopForwards_Cancel"]);
        // The data-action values give each button a fixed name that does not change with the
        // language of its label.
        builder.AddComponentParameter(382, "OnClick", EventCallback.Factory.Create(this, KeepForwarding));
        builder.CloseComponent();
        builder.AddMarkupContent(383, "\r\n                    ");
        builder.OpenComponent<Button>(384);
        builder.AddComponentParameter(385, "data-action", "confirm");
        builder.AddComponentParameter(386, "Label", (string)Text["Cluster_StopForwards_Confirm"]);
        builder.AddComponentParameter(387, "Variant", ButtonVariant.Primary);
        // The stopping state captured when the dialog is drawn is what gets stopped, even if other
        // state changes before the click.
        builder.AddComponentParameter(388, "OnClick", EventCallback.Factory.Create(this, () => StopTheForwardsAsync(stopping)));
        builder.CloseComponent();
    };
}
