using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Updates;

/// <summary>
/// A downloaded update's release notes on a <see cref="Dialog"/>, with an action of its own to
/// complete the installation.
/// </summary>
public sealed partial class ReleaseNotesDialog
{
    /// <summary>
    /// The product's name as it is displayed to the user.
    /// </summary>
    [Parameter, EditorRequired] public required string Product { get; set; }

    /// <summary>
    /// The version of the release.
    /// </summary>
    [Parameter, EditorRequired] public required string Version { get; set; }

    /// <summary>
    /// The release notes, possibly multi-line.
    /// </summary>
    [Parameter, EditorRequired] public required string Notes { get; set; }

    /// <summary>
    /// The update's own action — to restart, to install.
    /// </summary>
    [Parameter, EditorRequired] public required RenderFragment Action { get; set; }

    /// <summary>
    /// Fires when the dialog closes — by the close button or by a click outside.
    /// </summary>
    [Parameter] public EventCallback OnClose { set; get; }

    /// <summary>
    /// Set by the renderer before first use, so it is never read as null by the markup.
    /// </summary>
    [Inject] private IStringLocalizer<ReleaseNotesDialog> Text { set; get; } = null!;

    /// <summary>
    /// The notes' non-empty lines, as they're written (blank lines left out).
    /// </summary>
    private IEnumerable<string> Lines => Notes.Split('\n').Select(line => line.TrimEnd('\r'))
                                              .Where(line => !string.IsNullOrWhiteSpace(line));

    /// <summary>
    /// Closes the dialog, whichever way it's dismissed.
    /// </summary>
    private Task CloseAsync() => OnClose.InvokeAsync();
}
