using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Updates;
using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Updates;

/// <summary>
/// The alert shown when a mandatory update is offered.
/// </summary>
public sealed partial class MandatoryUpdateAlert
{
    // Past it, the message wouldn't fit comfortably on one line and the alert gets wide.
    private const int TheLongestNarrowText = 130;

    /// <summary>
    /// The product's name as it is displayed to the user.
    /// </summary>
    [Parameter, EditorRequired] public required string Product { get; set; }

    /// <summary>
    /// The version of the app running now, as displayed to the user.
    /// </summary>
    [Parameter, EditorRequired] public required string CurrentVersion { get; set; }

    /// <summary>
    /// The update this alert is offering.
    /// </summary>
    [Parameter, EditorRequired] public required OfferedDesktopUpdate Offered { get; set; }

    /// <summary>
    /// Fires when the update's action is pressed.
    /// </summary>
    [Parameter] public EventCallback OnUpdate { set; get; }

    /// <summary>
    /// Set by the renderer before first use; null until then, hence the forgiving initialiser.
    /// </summary>
    [Inject] private IDesktopLifetime Lifetime { set; get; } = null!;
    /// <summary>
    /// Keys missing from the resources render as the key itself, so a missing translation shows
    /// rather than throws.
    /// </summary>
    [Inject] private IStringLocalizer<MandatoryUpdateAlert> Text { set; get; } = null!;

    /// <summary>
    /// The fixed message of the alert.
    /// </summary>
    private string Message => Text["MandatoryUpdateAlert_Text", Product, CurrentVersion,
                                    Offered.Update.Version];

    /// <summary>
    /// Whether the alert gets the wide width — the release notes need the room, and so does a
    /// message too long for one line.
    /// </summary>
    private bool Wide => Offered.Notes is not null || Message.Length > TheLongestNarrowText;

    /// <summary>
    /// The release notes' non-empty lines, as they're written (blank lines left out).
    /// </summary>
    private IEnumerable<string> Lines => (Offered.Notes ?? string.Empty).Split('\n')
                                                                        .Select(line => line.TrimEnd('\r'))
                                                                        .Where(line => !string.IsNullOrWhiteSpace(line));

    /// <summary>
    /// The label of the action, for the update's own state — downloading, download, or restart.
    /// </summary>
    private string LabelOfTheUpdate => Offered is { Downloading: true } ? Text["MandatoryUpdateAlert_Downloading", Offered.Progress]
                                     : Offered?.Update?.Mode == DesktopUpdateMode.Deferred ? Text["MandatoryUpdateAlert_Download"]
                                     : Text["MandatoryUpdateAlert_Restart"];
}
