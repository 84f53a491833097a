/*
 * Builds the cluster screen's overlays from its state fields: each flag or field that is set adds
 * one popup, dialog or alert, and clearing it drops that overlay from the next render. The checks
 * are independent, so more than one overlay can render at once, in the order written here. Every
 * callback is made with EventCallback.Factory against this screen, and handlers that need the open
 * state get the local copy captured in that render. Some overlays call SetKey with their state
 * object, so a new state object makes Blazor build a new component instead of reusing the old one.
 * The sequence numbers are fixed literals because Blazor's diff matches frames by them, so each
 * number must stay tied to its place in the code.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ZenvoMex.Application;
using ZenvoMex.Application.Dashboards;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Contracts.Resources;
using Jalronor.Sdk.Ui.Components.Overlays;
using ZenvoMex.Ui.Components.Dashboards;
using ZenvoMex.Ui.Components.Overlays;
using ZenvoMex.Ui.Components.Help;
using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Desktop.Ui.Components.Confirmations;
using Jalronor.Sdk.Ui.Primitives.Actions;
using ZenvoMex.Ui.Components.Confirmations;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using ZenvoMex.Ui.Components.Clusters;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Primitives.Navigation;
using Jalronor.Sdk.Ui.Primitives;
using ZenvoMex.Ui.Components;
using ZenvoMex.Contracts;

namespace ZenvoMex.Ui.Screens.Cluster;

public sealed partial class ClusterScreen : ComponentBase, IAsyncDisposable, IClusterTabNames, IHandleEvent
{
    /// <summary>
    /// The cluster's overlays: the kind picker, the tree's menu, and each dialog or
    /// warning that shows while its state is set.
    /// </summary>
    private RenderFragment Overlays() => builder =>
    {
        // The kind picker shows only while this flag is set, and its search text lives in
        // _kindSearch rather than in the popup. Each keystroke goes through SearchTheKinds, and
        // the screen feeds the filtered _kindCells back in on the next render.
        if (_choosingKind)
        {
            builder.OpenComponent<Jalronor.Sdk.Ui.Components.Overlays.Popup>(229);
            builder.AddComponentParameter(230, "Cells", _kindCells);
            builder.AddComponentParameter(231, "Label", (string)Text["Cluster_NewResource"]);
            builder.AddComponentParameter(232, "Role", Jalronor.Sdk.Ui.Components.Overlays.PopupRole.Menu);
            // The popup is placed beside the TheNewResource element, so that element must exist
            // whenever the flag is set.
            builder.AddComponentParameter(233, "Origin", Jalronor.Sdk.Ui.Components.Overlays.PopupOrigin.Beside(TheNewResource));
            builder.AddComponentParameter(234, "Search", _kindSearch);
            builder.AddComponentParameter(235, "SearchChanged", EventCallback.Factory.Create<string>(this, SearchTheKinds));
            // Choosing a kind passes its string key to NewResourceAsync. Closing goes to
            // CloseTheKinds, which is the path for dismissing without a choice.
            builder.AddComponentParameter(236, "OnChoose", EventCallback.Factory.Create<string>(this, NewResourceAsync));
            builder.AddComponentParameter(237, "OnClose", EventCallback.Factory.Create(this, CloseTheKinds));
            builder.CloseComponent();
        }

        // Both values must be present: a set _treeMenu with no TreeMenuCells draws nothing. Item2
        // of the anchored pair is the popup's origin, so the menu opens where the pair says it was
        // opened.
        if (_treeMenu is { } anchoredTree && TreeMenuCells is { } treeCells)
        {
            builder.OpenComponent<Jalronor.Sdk.Ui.Components.Overlays.Popup>(238);
            builder.AddComponentParameter(239, "Cells", treeCells);
            builder.AddComponentParameter(240, "Label", TreeMenuLabel);
            builder.AddComponentParameter(241, "Origin", anchoredTree.Item2);
            // A chosen entry's key goes to ChooseInTheMenuOfTheTree, and dismissal goes to
            // CloseTheMenuOfTheTree.
            builder.AddComponentParameter(242, "OnChoose", EventCallback.Factory.Create<string>(this, ChooseInTheMenuOfTheTree));
            builder.AddComponentParameter(243, "OnClose", EventCallback.Factory.Create(this, CloseTheMenuOfTheTree));
            builder.CloseComponent();
        }

        // One _naming state serves two dialogs. If Renamed is set, the dialog renames that
        // dashboard; otherwise the else branch below adds a new one. Both dialogs submit to the
        // same NameTheDashboardAsync, so that method must tell the two cases apart from _naming
        // itself.
        if (_naming is { Renamed: { } renamed } naming)
        {
            // Keyed on the state as well as the dashboard: two refusals in a row
            // must be two dialogs, not one.
            builder.OpenComponent<Jalronor.Sdk.Ui.Components.Overlays.NameDialog>(244);
            builder.AddComponentParameter(245, "FieldAttributes", TheFieldOfTheName);
            // The title quotes the current name, and Value prefills the field with that same name,
            // so an untouched submit sends back the unchanged name.
            builder.AddComponentParameter(246, "Title", (string)Text["Cluster_RenameDashboard_Title", renamed.Name]);
            builder.AddComponentParameter(247, "Label", (string)Text["Cluster_DashboardName"]);
            builder.AddComponentParameter(248, "Value", renamed.Name);
            // NameRefusalOf is wrapped in an explicit Func so the parameter gets the delegate type
            // the dialog expects. It returns the refusal text for a typed name, and it takes a
            // cancellation token so a stale check can be abandoned as the user keeps typing.
            builder.AddComponentParameter(249, "Validate", new Func<string, CancellationToken, Task<string>>(NameRefusalOf));
            builder.AddComponentParameter(250, "SubmitLabel", (string)Text["Cluster_RenameDashboard_Submit"]);
            // Busy and Refusal are read from the state on each render, so the dialog shows
            // progress and a rejection without keeping its own copy.
            builder.AddComponentParameter(251, "Busy", naming.Busy);
            builder.AddComponentParameter(252, "Refusal", naming.Refusal);
            builder.AddComponentParameter(253, "OnSubmit", EventCallback.Factory.Create<string>(this, NameTheDashboardAsync));
            builder.AddComponentParameter(254, "OnCancel", EventCallback.Factory.Create(this, KeepTheName));
            builder.SetKey(naming);
            builder.CloseComponent();
        }
        else if (_naming is { } adding)
        {
            // A suggested name written in, so it is already there to save.
            builder.OpenComponent<Jalronor.Sdk.Ui.Components.Overlays.NameDialog>(255);
            builder.AddComponentParameter(256, "FieldAttributes", TheFieldOfTheName);
            builder.AddComponentParameter(257, "Title", (string)Text["Cluster_NewDashboard_Title"]);
            builder.AddComponentParameter(258, "Label", (string)Text["Cluster_DashboardName"]);
            // SuggestedName is called on every render of this branch, not once when the dialog
            // opens.
            builder.AddComponentParameter(259, "Suggestion", SuggestedName());
            builder.AddComponentParameter(260, "Validate", new Func<string, CancellationToken, Task<string>>(NameRefusalOf));
            builder.AddComponentParameter(261, "SubmitLabel", (string)Text["Cluster_NewDashboard_Submit"]);
            builder.AddComponentParameter(262, "Busy", adding.Busy);
            builder.AddComponentParameter(263, "Refusal", adding.Refusal);
            builder.AddComponentParameter(264, "OnSubmit", EventCallback.Factory.Create<string>(this, NameTheDashboardAsync));
            builder.AddComponentParameter(265, "OnCancel", EventCallback.Factory.Create(this, KeepTheName));
            // Keyed on the adding state, like the rename branch, so a fresh state brings a fresh
            // dialog.
            builder.SetKey(adding);
            builder.CloseComponent();
        }

        // The warning names the dashboard held in _deletingDashboard. Dismissing the alert and
        // pressing its cancel button both go to KeepTheDashboard, so the two ways out take one
        // path.
        if (_deletingDashboard is { } deleted)
        {
            builder.OpenComponent<Jalronor.Sdk.Ui.Components.Overlays.Alert>(266);
            builder.AddComponentParameter(267, "Kind", Jalronor.Sdk.Ui.Components.Overlays.AlertKind.Warning);
            builder.AddComponentParameter(268, "Title", (string)Text["Cluster_DeleteDashboard_Title", deleted.Name]);
            builder.AddComponentParameter(269, "Text", (string)Text["Cluster_DeleteDashboard_Text"]);
            builder.AddComponentParameter(270, "OnCancel", EventCallback.Factory.Create(this, KeepTheDashboard));
            // Buttons is a RenderFragment passed with AddAttribute. The cast lets the lambda be
            // given as that fragment type.
            builder.AddAttribute(271, "Buttons", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<Jalronor.Sdk.Ui.Primitives.Actions.Button>(272);
                buttons.AddComponentParameter(273, "data-action", "cancel");
                buttons.AddComponentParameter(274, "Label", (string)Text["Cluster_DeleteDashboard_Cancel"]);
                buttons.AddComponentParameter(275, "OnClick", EventCallback.Factory.Create(this, KeepTheDashboard));
                buttons.CloseComponent();
                // Only this Primary button calls DeleteTheDashboardAsync. The deletion starts from
                // a click on it and never from closing the alert.
                buttons.OpenComponent<Jalronor.Sdk.Ui.Primitives.Actions.Button>(277);
                buttons.AddComponentParameter(278, "data-action", "confirm");
                buttons.AddComponentParameter(279, "Label", (string)Text["Cluster_DeleteDashboard_Confirm"]);
                buttons.AddComponentParameter(280, "Variant", Jalronor.Sdk.Ui.Primitives.Actions.ButtonVariant.Primary);
                buttons.AddComponentParameter(281, "OnClick", EventCallback.Factory.Create(this, DeleteTheDashboardAsync));
                buttons.CloseComponent();
            }));
            builder.CloseComponent();
        }

        // The chart dialog takes its Chart, Busy flag and Refusal from the _charting state. Saving
        // hands the edited draft to SaveTheChartAsync.
        if (_charting is { } charting)
        {
            // Keyed on the state: two edited charts' panels must not carry a save
            // between them.
            builder.OpenComponent<ZenvoMex.Ui.Components.Dashboards.DashboardChartDialog>(282);
            builder.AddComponentParameter(283, "Chart", charting.Chart);
            builder.AddComponentParameter(284, "Busy", charting.Busy);
            builder.AddComponentParameter(285, "Refusal", charting.Refusal);
            // The test closure captures this render's charting, so TestTheChartAsync runs the
            // draft against the tab the dialog was opened for. It returns a read view for the
            // dialog to show.
            builder.AddComponentParameter(286, "Test", new Func<DashboardChartDraft, Task<DashboardChartReadView>>(
                drafted => TestTheChartAsync(charting.Tab, drafted)));
            builder.AddComponentParameter(287, "OnSave", EventCallback.Factory.Create<DashboardChartDraft>(this, SaveTheChartAsync));
            builder.AddComponentParameter(288, "OnCancel", EventCallback.Factory.Create(this, KeepTheChart));
            builder.SetKey(charting);
            builder.CloseComponent();
        }

        // _removingChart pairs the tab (Item1) with the chart (Item2). The title names the chart,
        // and the text names the dashboard it would be removed from.
        if (_removingChart is { } removing)
        {
            var tab = removing.Item1;
            var chart = removing.Item2;
            builder.OpenComponent<Jalronor.Sdk.Ui.Components.Overlays.Alert>(289);
            builder.AddComponentParameter(290, "Kind", Jalronor.Sdk.Ui.Components.Overlays.AlertKind.Warning);
            builder.AddComponentParameter(291, "Title", (string)Text["Cluster_RemoveChart_Title", chart.Title]);
            builder.AddComponentParameter(292, "Text", (string)Text["Cluster_RemoveChart_Text", tab.Dashboard.Name]);
            // Dismissing and the cancel button both call KeepTheChartOnTheDashboard. Only the
            // Primary confirm button below calls RemoveTheChartAsync.
            builder.AddComponentParameter(293, "OnCancel", EventCallback.Factory.Create(this, KeepTheChartOnTheDashboard));
            builder.AddAttribute(294, "Buttons", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<Jalronor.Sdk.Ui.Primitives.Actions.Button>(295);
                buttons.AddComponentParameter(296, "data-action", "cancel");
                buttons.AddComponentParameter(297, "Label", (string)Text["Cluster_RemoveChart_Cancel"]);
                buttons.AddComponentParameter(298, "OnClick", EventCallback.Factory.Create(this, KeepTheChartOnTheDashboard));
                buttons.CloseComponent();
                buttons.OpenComponent<Jalronor.Sdk.Ui.Primitives.Actions.Button>(300);
                buttons.AddComponentParameter(301, "data-action", "confirm");
                buttons.AddComponentParameter(302, "Label", (string)Text["Cluster_RemoveChart_Confirm"]);
                buttons.AddComponentParameter(303, "Variant", Jalronor.Sdk.Ui.Primitives.Actions.ButtonVariant.Primary);
                buttons.AddComponentParameter(304, "OnClick", EventCallback.Factory.Create(this, RemoveTheChartAsync));
                buttons.CloseComponent();
            }));
            builder.CloseComponent();
        }

        // The discard warning uses the shared Discard confirmation, and its text comes from the
        // state rather than from a fixed string.
        if (_discarding is { } discarding)
        {
            builder.OpenComponent<Jalronor.Sdk.Desktop.Ui.Components.Confirmations.ConfirmationAlert>(305);
            builder.AddComponentParameter(306, "Confirmation", ZenvoMex.Ui.Components.Confirmations.TelnerixConfirmations.Discard);
            builder.AddComponentParameter(307, "Title", (string)Text["Cluster_Discard_Title"]);
            builder.AddComponentParameter(308, "Text", discarding.Text);
            builder.AddComponentParameter(309, "CancelLabel", (string)Text["Cluster_Discard_Cancel"]);
            builder.AddComponentParameter(310, "ConfirmLabel", (string)Text["Cluster_Discard_Confirm"]);
            // The lambda passes the captured discarding state to DiscardAsync. The confirmation
            // therefore acts on the state this render showed, not on whatever _discarding holds
            // when the click lands.
            builder.AddComponentParameter(311, "OnConfirm", EventCallback.Factory.Create(this, () => DiscardAsync(discarding)));
            builder.AddComponentParameter(312, "OnCancel", EventCallback.Factory.Create(this, KeepTheChanges));
            // Keyed on the discarding state, so a new request gets its own alert instance.
            builder.SetKey(discarding);
            builder.CloseComponent();
        }

        // The deletion's progress is drawn at most once every ChangeInterval, the dialog drawn again
        // from the deletion state and the count done.
        if (_deleting is { } deletion)
        {
            // ObservedRegion watches deletion.Progress. It hands the current count, which may be
            // null, to DeleteDialogOf together with the deletion, so only this region redraws as
            // the count moves.
            builder.OpenComponent<Jalronor.Sdk.Ui.ObservedRegion<int?>>(313);
            builder.AddComponentParameter(314, "State", deletion.Progress);
            builder.AddComponentParameter(315, "Delay", ChangeInterval);
            builder.AddComponentParameter(316, "ChildContent", (RenderFragment<int?>)(progress => DeleteDialogOf(deletion, progress)));
            // Keyed on the deletion, so a second deletion starts with a new region rather than the
            // old one's last count.
            builder.SetKey(deletion);
            builder.CloseComponent();
        }

        // The apply preview shows the before and after manifests. It also shows a refusal with its
        // message and detail, and a warning with its message, all taken from the _comparing state.
        if (_comparing is { } comparing)
        {
            builder.OpenComponent<ZenvoMex.Ui.Components.Overlays.ApplyPreviewDialog>(328);
            builder.AddComponentParameter(329, "Kind", comparing.Kind);
            builder.AddComponentParameter(330, "Name", comparing.Name);
            builder.AddComponentParameter(331, "Before", comparing.Before);
            builder.AddComponentParameter(332, "After", comparing.After);
            builder.AddComponentParameter(333, "Refusal", comparing.Refusal);
            builder.AddComponentParameter(334, "RefusalMessage", comparing.RefusalMessage);
            builder.AddComponentParameter(335, "RefusalDetail", comparing.Detail);
            builder.AddComponentParameter(336, "Warning", comparing.Warning);
            builder.AddComponentParameter(337, "WarningMessage", comparing.WarningMessage);
            // If the comparison belongs to a tab, that tab's Applying flag drives the busy state;
            // with no tab, the comparison's own flag is used.
            builder.AddComponentParameter(338, "Applying", comparing.Tab?.Applying ?? comparing.Applying);
            // Apply passes the captured comparison to ApplyTheComparisonAsync, and cancel goes to
            // KeepTheManifest.
            builder.AddComponentParameter(339, "OnApply", EventCallback.Factory.Create(this, () => ApplyTheComparisonAsync(comparing)));
            builder.AddComponentParameter(340, "OnCancel", EventCallback.Factory.Create(this, KeepTheManifest));
            builder.CloseComponent();
        }

        // The replicas dialog shows the row's name, the current count and the kind's scaling
        // setting. The row's StatusReference is passed as Owner.
        if (_scaling is { } scaling)
        {
            builder.OpenComponent<ZenvoMex.Ui.Components.Overlays.ReplicasDialog>(341);
            builder.AddComponentParameter(342, "Name", scaling.Row.Name);
            builder.AddComponentParameter(343, "Current", scaling.Current);
            builder.AddComponentParameter(344, "Scaling", scaling.Kind.Scaling);
            builder.AddComponentParameter(345, "Owner", scaling.Row.StatusReference);
            builder.AddComponentParameter(346, "Sending", scaling.Sending);
            builder.AddComponentParameter(347, "Refusal", scaling.Refusal);
            // The chosen replica count comes back as an int and goes to ScaleAsync together with
            // the captured scaling state.
            builder.AddComponentParameter(348, "OnScale", EventCallback.Factory.Create<int>(this, count => ScaleAsync(scaling, count)));
            builder.AddComponentParameter(349, "OnCancel", EventCallback.Factory.Create(this, KeepTheReplicas));
            builder.CloseComponent();
        }

        // The revisions dialog lists revising.Revisions for the row under its manifest kind.
        // Sending and Refusal show the progress and the outcome of a rollback.
        if (_revisioning is { } revising)
        {
            builder.OpenComponent<ZenvoMex.Ui.Components.Overlays.RevisionsDialog>(350);
            builder.AddComponentParameter(351, "Kind", revising.Kind.ManifestKind);
            builder.AddComponentParameter(352, "Name", revising.Row.Name);
            builder.AddComponentParameter(353, "Revisions", revising.Revisions);
            builder.AddComponentParameter(354, "Sending", revising.Sending);
            builder.AddComponentParameter(355, "Refusal", revising.Refusal);
            // The chosen revision arrives as a long and is passed with the captured state to
            // RollBackAsync.
            builder.AddComponentParameter(356, "OnRollBack", EventCallback.Factory.Create<long>(this, revision => RollBackAsync(revising, revision)));
            builder.AddComponentParameter(357, "OnCancel", EventCallback.Factory.Create(this, KeepTheRevision));
            builder.CloseComponent();
        }

        // The autoscaler dialog opens with the bounds held in the state: Least is the lower and
        // Most the upper.
        if (_bounding is { } bounding)
        {
            builder.OpenComponent<ZenvoMex.Ui.Components.Overlays.AutoscalerDialog>(358);
            builder.AddComponentParameter(359, "Name", bounding.Row.Name);
            builder.AddComponentParameter(360, "Least", bounding.Least);
            builder.AddComponentParameter(361, "Most", bounding.Most);
            builder.AddComponentParameter(362, "Sending", bounding.Sending);
            builder.AddComponentParameter(363, "Refusal", bounding.Refusal);
            // The dialog returns a pair, and its first and second items go to ScaleAutoscalerAsync
            // in that order, after the captured state.
            builder.AddComponentParameter(364, "OnScale", EventCallback.Factory.Create<(int, int)>(this, pair => ScaleAutoscalerAsync(bounding, pair.Item1, pair.Item2)));
            builder.AddComponentParameter(365, "OnCancel", EventCallback.Factory.Create(this, KeepTheBounds));
            builder.CloseComponent();
        }

        if (_forwarding is { } forwarding)
        {
            builder.OpenComponent<ZenvoMex.Ui.Components.Overlays.PortForwardDialog>(366);
            // The target text is worked out by TargetOf from the kind and row name on every
            // render.
            builder.AddComponentParameter(367, "Target", TargetOf(forwarding.Kind, forwarding.Row.Name));
            builder.AddComponentParameter(368, "Options", forwarding.Options);
            builder.AddComponentParameter(369, "Sending", forwarding.Sending);
            builder.AddComponentParameter(370, "Refusal", forwarding.Refusal);
            // The choice made in the dialog comes back as a PortForwardChoice and goes to
            // ForwardAsync with the captured forwarding state.
            builder.AddComponentParameter(371, "OnForward", EventCallback.Factory.Create<ZenvoMex.Ui.Components.Overlays.PortForwardChoice>(
                this, chosen => ForwardAsync(forwarding, chosen)));
            builder.AddComponentParameter(372, "OnCancel", EventCallback.Factory.Create(this, KeepFromForwarding));
            builder.CloseComponent();
        }

        // The stop warning's title names stopping.Context. Its text and its buttons both come from
        // helpers fed the same state, so they stay in step with each other.
        if (_stopping is { } stopping)
        {
            builder.OpenComponent<Jalronor.Sdk.Ui.Components.Overlays.Alert>(373);
            builder.AddComponentParameter(374, "Kind", Jalronor.Sdk.Ui.Components.Overlays.AlertKind.Warning);
            builder.AddComponentParameter(375, "Title", (string)Text["Cluster_StopForwards_Title", stopping.Context]);
            builder.AddComponentParameter(376, "Text", StopTextOf(stopping));
            builder.AddComponentParameter(377, "OnCancel", EventCallback.Factory.Create(this, KeepForwarding));
            builder.AddAttribute(378, "Buttons", StopForwardsActionsOf(stopping));
            builder.CloseComponent();
        }

        if (_restarting is { } restarting)
        {
            // The restart uses the shared Restart confirmation, and the title names the row being
            // restarted.
            builder.OpenComponent<Jalronor.Sdk.Desktop.Ui.Components.Confirmations.ConfirmationAlert>(389);
            builder.AddComponentParameter(390, "Confirmation", ZenvoMex.Ui.Components.Confirmations.TelnerixConfirmations.Restart);
            builder.AddComponentParameter(391, "Title", (string)Text["Cluster_Restart_Title", restarting.Row.Name]);
            builder.AddComponentParameter(392, "Text", (string)Text["Cluster_Restart_Text"]);
            builder.AddComponentParameter(393, "CancelLabel", (string)Text["Cluster_Restart_Cancel"]);
            builder.AddComponentParameter(394, "ConfirmLabel", (string)Text["Cluster_Restart_Confirm"]);
            // The help action opens the help topic for restarts.
            builder.AddComponentParameter(395, "OnHelp", EventCallback.Factory.Create(this, Topics.HelpFor(TelnerixHelp.Restart)));
            // Confirming passes the captured restarting state to RestartAsync. Cancelling goes to
            // KeepRunning.
            builder.AddComponentParameter(396, "OnConfirm", EventCallback.Factory.Create(this, () => RestartAsync(restarting)));
            builder.AddComponentParameter(397, "OnCancel", EventCallback.Factory.Create(this, KeepRunning));
            // If a confirmation setting fails to save, the exception is handed to
            // SayTheConfirmationsUnsaved.
            builder.AddComponentParameter(398, "OnUnsaved", EventCallback.Factory.Create<Exception>(this, SayTheConfirmationsUnsaved));
            builder.SetKey(restarting);
            builder.CloseComponent();
        }

        // This content is added after every overlay, whichever states are set. It uses After with
        // GiveTheFocusBackFromTheKindsAsync, and its sequence number comes after all the overlay
        // frames above.
        builder.AddContent(399, After(GiveTheFocusBackFromTheKindsAsync));
    };
}
