/*
 * Builds the delete dialog for a pending deletion. It passes the kind, count and message, marks
 * pod deletions, and routes the user's choice back to DeleteAsync with the same deletion record.
 */
using System.Collections.Immutable;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Terminals;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using ZenvoMex.Application.Dashboards;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Contracts.Resources;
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
    /// Delete what is named
    /// </summary>
    private RenderFragment DeleteDialogOf(Deleting deleting, int? done) => builder =>
        {
            // The sequence numbers are fixed so Blazor can match this component across renders.
            builder.OpenComponent<DeleteDialog>(317);
            builder.AddComponentParameter(318, "Kind", deleting.Kind.ManifestKind);
            builder.AddComponentParameter(319, "Kinds", KindLabel(deleting.Kind.Name));
            builder.AddComponentParameter(320, "Named", deleting.Named);
            // Count is the number of resources queued in this deletion.
            builder.AddComponentParameter(321, "Count", deleting.Resources.Count);
            builder.AddComponentParameter(322, "Message", DeleteTextOf(deleting));
            // This is true only when the kind's name equals ThePods, which lets the dialog treat
            // pods differently.
            builder.AddComponentParameter(323, "IsPod", deleting.Kind.Name == ThePods);
            // Done is passed through as given and may be null.
            builder.AddComponentParameter(324, "Done", done);
            // The closure captures this deleting record, so the choice always acts on the deletion
            // that opened the dialog.
            builder.AddComponentParameter(325, "OnDelete", EventCallback.Factory.Create<DeletionChoice>(this, choice => DeleteAsync(deleting, choice)));
            builder.AddComponentParameter(326, "OnCancel", EventCallback.Factory.Create(this, KeepTheResource));
            builder.CloseComponent();
        };
}
