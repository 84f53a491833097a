/*
 * Opens a comparison between the manifest in a tab and the cluster's copy, and fills it in from a
 * preview query. The comparison record is stored in _comparing and the overlays region is drawn
 * before the query, so the overlay shows at once. After the await, _comparing is checked by
 * reference and the answer is written only into that same record. A refusal fills the refusal text
 * and detail. Otherwise the before and after views, version and taken fields are filled, with a
 * warning when fields are taken.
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
    /// Compare the manifest being edited with what the cluster holds -
    /// the overlay opens at once and is filled in when the preview
    /// answers, unless another comparison took its place meanwhile
    /// </summary>
    private async Task CompareAsync(ManifestTab tab)
    {
        // Nothing happens unless there is a connection, shown YAML, no unencodable marker, no
        // apply under way, and no comparison already open.
        if (Session.Connection is { } connection
            && tab.Shown is { } yaml
            && tab.Unencodable is null
            && !tab.Applying
            && _comparing is null)
        {
            // A deleted tab compares against no resource. The namespace falls back to the
            // session's. A new tab starts with an empty name until the preview can supply one.
            Comparing comparing = new()
            {
                Tab = tab,
                Yaml = yaml,
                Resource = tab.Deleted ? null : tab.Identity,
                Namespace = tab.Namespace ?? Session.Namespace,
                Kind = tab.Kind.ManifestKind,
                Name = tab.IsNew ? string.Empty : tab.Name
            };

            // This is set before the await, so a second call during the query fails the guard
            // above.
            _comparing = comparing;

            Draw(Regions.Overlays);

            ResourceApplicationPreview preview = await Dispatcher.QueryAsync(new PreviewResourceApplication
            {
                Context = connection.Context,
                Resource = comparing.Resource,
                Namespace = comparing.Namespace,
                Yaml = yaml
            }, CancellationToken.None);

            // If _comparing was cleared or replaced while the preview ran, this answer is dropped
            // so it cannot fill in a comparison that is no longer shown.
            if (ReferenceEquals(_comparing, comparing))
            {
                if (preview.Refusal is { } refusal)
                {
                    (LocalizedString said, string detail) = Said(LabelOf(tab), refusal);

                    // The cast gives the text that is shown, and the name keeps the localization
                    // key as the message.
                    comparing.Refusal = (string)said;
                    comparing.RefusalMessage = said.Name;
                    comparing.Detail = detail;
                }
                else
                {
                    // The preview's identity replaces the guessed kind and name, so a new tab that
                    // started with an empty name gets the name the manifest carries.
                    if (preview.Identity is { } identity)
                    {
                        comparing.Kind = identity.Kind;
                        comparing.Name = identity.Name;
                    }

                    comparing.Before = preview.Current;
                    comparing.After = preview.Result;
                    comparing.Version = preview.Version;
                    comparing.Taken = preview.Taken;

                    // The warning appears only when the preview reports taken fields. With a count
                    // of zero, both the warning and its key stay null.
                    LocalizedString? warning = preview.Taken.Count == 0
                        ? null
                        : Text["Cluster_Compare_Taken", ConflictsOf(preview.Taken)];

                    comparing.Warning = warning?.Value;
                    comparing.WarningMessage = warning?.Name;
                }
            }
        }
    }
}
