/*
 * Renders the two buttons of the stop-forwards dialog. Cancel calls KeepForwarding. Confirm,
 * styled as primary, calls StopTheForwardsAsync with the stopping record the dialog was opened
 * for.
 */
using System.Collections.Immutable;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Terminals;
using Jalronor.Sdk.Ui.Primitives.Actions;
using ZenvoMex.Application.Dashboards;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Ui.Components;
using ZenvoMex.Ui.Components.Dashboards;
using ZenvoMex.Ui.Components.Metrics;
using ZenvoMex.Ui.Components.Overlays;
using ZenvoMex.Ui.Components.Shell;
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
        // Cancel is written first and carries data-action "cancel", so the two buttons can be told
        // apart by that attribute.
        builder.OpenComponent<Button>(379);
        builder.AddComponentParameter(380, "data-action", "cancel");
        builder.AddComponentParameter(381, "Label", (string)Text["Cluster_StopForwards_Cancel"]);
        builder.AddComponentParameter(382, "OnClick", EventCallback.Factory.Create(this, KeepForwarding));
        builder.CloseComponent();
        // The whitespace markup keeps the spacing between the buttons; it has its own sequence
        // number like any other frame.
        builder.AddMarkupContent(383, "\r\n                    ");
        // The lambda captures this stopping record, so confirming stops exactly the forwards the
        // dialog listed.
        builder.OpenComponent<Button>(384);
        builder.AddComponentParameter(385, "data-action", "confirm");
        builder.AddComponentParameter(386, "Label", (string)Text["Cluster_StopForwards_Confirm"]);
        builder.AddComponentParameter(387, "Variant", ButtonVariant.Primary);
        // Only the confirm button sets a variant; cancel keeps the default look.
        builder.AddComponentParameter(388, "OnClick", EventCallback.Factory.Create(this, () => StopTheForwardsAsync(stopping)));
        builder.CloseComponent();
    };
}
