namespace Jalronor.Sdk.Desktop.Ui.Components.About;

using Jalronor.Sdk.Desktop.About;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

/// <summary>
/// The product about dialog: the product and its running build, with every library the host redistributes.
/// <para>
/// The host keeps the open flag and renders the dialog only while it is open. A click outside the dialog
/// and the close button both raise <see cref="OnClose"/>.
/// </para>
/// <para>
/// The running build is the host's to supply. A host that registers none gets the
/// <see cref="RunningBuild"/> of this process. A host that registers one in its service collection
/// supersedes that.
/// </para>
/// </summary>
public sealed partial class AboutDialog : ComponentBase
{
    /// <summary>
    /// The version reported when neither the host nor the running build declares one.
    /// </summary>
    private const string DevelopmentVersion = "0.0.0";

    /// <summary>The application technical name, always supplied.</summary>
    [Parameter, EditorRequired] public required string Name { get; set; }

    /// <summary>The application initials, when it has no <see cref="Logo"/>.</summary>
    [Parameter] public string? Initials { get; set; }

    /// <summary>The address of the application's mark, drawn instead of the initials when supplied.</summary>
    [Parameter] public string? Logo { get; set; }

    /// <summary>
    /// The version of <u>the application</u> the dialog is about.
    /// <see langword="null"/> or a blank version falls back to the running build's version.
    /// </summary>
    /// <remarks>
    /// A supplied value is trimmed. When neither this nor the running build declares a version, the
    /// development version is shown.
    /// </remarks>
    [Parameter] public string? Version { get; set; }

    /// <summary>Raised when the dialog is closed or cancelled.</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// The color the brand heading is tinted by.
    /// </summary>
    [Parameter] public ProjectColor Color { get; set; } = ProjectColor.Cobalt;

    /// <summary>
    /// The rows the host presents about <u>itself</u>, in the order they read, after the SDK's own rows.
    /// </summary>
    [Parameter] public IReadOnlyList<AboutFact> Facts { get; set; } = [];

    /// <summary>
    /// The notices shown after the SDK's own. A notice whose name is already listed is skipped.
    /// An empty list shows <see cref="SdkThirdPartyNotices.All"/> alone.
    /// </summary>
    [Parameter] public IReadOnlyList<ThirdPartyNotice> Notices { get; set; } = [];

    /// <summary>
    /// The services the running build is resolved from.
    /// </summary>
    [Inject] IServiceProvider Services { get; set; } = null!;

    /// <summary>
    /// Opens the license pages of the third party notices.
    /// </summary>
    [Inject] IExternalLinks Links { get; set; } = null!;

    /// <summary>
    /// The localized texts of the dialog.
    /// </summary>
    [Inject] IStringLocalizer<AboutDialog> Text { get; set; } = null!;

    /// <summary>From <see cref="Services"/> in <see cref="OnInitialized"/>.</summary>
    RunningBuild Running { get; set; } = null!;

    /// <summary>The notices shown, built from <see cref="Notices"/>.</summary>
    IReadOnlyList<ThirdPartyNotice> Shown { get; set; } = [];

    /// <inheritdoc/>
    protected sealed override void OnInitialized()

        => Running = Services.GetService<RunningBuild>() ?? RunningBuild.OfThisProcess();

    /// <summary>The running version, or <see cref="Version"/> when it declares one of its own.</summary>
    string VersionRunning
    {
        get
        {
            // A blank or whitespace-only Version counts as absent. A supplied Version is trimmed,
            // so " 1.2 " shows as "1.2".
            string? chosen = string.IsNullOrWhiteSpace(Version) ? Running.Version : Version.Trim();

            // Reached only when neither Version nor the running build declares a version.
            return chosen ?? DevelopmentVersion;
        }
    }

    /// <inheritdoc/>
    /// <remarks>
    /// The supplied notices are joined to the SDK's notices.
    /// </remarks>
    protected sealed override void OnParametersSet()

        => Shown = Merged(SdkThirdPartyNotices.All, Notices);

    /// <summary>
    /// Joins the two lists, keeping only the first notice of each name, compared without regard to case.
    /// </summary>
    static IReadOnlyList<ThirdPartyNotice> Merged(
        IReadOnlyList<ThirdPartyNotice> first, IReadOnlyList<ThirdPartyNotice> others)
    {
        // Names are compared ordinally without regard to case, so "Alpha" and "ALPHA" count as one
        // name.
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var merged = new List<ThirdPartyNotice>();
        // SDK notices come first, so a host notice with the same name as one of them is dropped,
        // and so is any later repeat in the host's own list. For example, SDK notices "Alpha" and
        // "Beta" and host notices "beta" and "Gamma" give Alpha, Beta, Gamma.
        foreach (var notice in first.Concat(others))

            if (names.Add(notice.Name))

                merged.Add(notice);

        // The result is a copy, so a later change to the host's list does not change what is shown
        // until parameters are set again. It also keeps @key unique, because two rows can never
        // share a name.
        return [.. merged];
    }

    /// <summary>
    /// The open is not cancelled when the dialog closes, so a page already requested still opens.
    /// </summary>
    Task OpenAsync(ThirdPartyNotice notice)

        => Links.OpenAsync(notice.LicenseAddress, CancellationToken.None);

    /// <summary>
    /// The button and a click outside both end here. The dialog never closes itself, because the
    /// host owns the open flag.
    /// </summary>
    Task CloseAsync() => OnClose.InvokeAsync();
}
