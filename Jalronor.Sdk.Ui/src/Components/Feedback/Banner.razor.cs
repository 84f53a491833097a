using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Ui.Components.Feedback;

/// <summary>
/// A message that stays where it is put, drawn in the tone of its kind.
/// </summary>
/// <remarks>
/// <para>
///     This is the non-modal counterpart to a toast. Use it to carry on-screen
///     feedback - something you had to do, or something that went wrong - that is
///     visible until it is acted on rather than dismissed by a deadline.
///
///     A banner does not decide its own visibility; its parent draws it while the
///     message exists. A banner that is not closable has no close button to remove
///     it.
/// </para>
/// </remarks>
public sealed partial class Banner : ComponentBase
{
    /// <summary>
    /// The severity of the message.
    /// </summary>
    [Parameter, EditorRequired]
    public required BannerKind Kind { get; set; }

    /// <summary>
    /// Attributes written onto the banner, such as a <c>data-message</c> a test finds it by.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// The message, short enough to sit as one line.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Text { get; set; }

    /// <summary>
    /// Further text following <see cref="Text">the message</see>.
    /// </summary>
    [Parameter]
    public string? Detail { get; set; }

    /// <summary>
    /// Whether the banner lies within a line of text instead of standing on its own.
    /// </summary>
    [Parameter]
    public bool Inline { get; set; }

    /// <summary>
    /// What the client may do about the message - answer it, retry it, open to look.
    /// </summary>
    /// <remarks>
    /// Optional, so a banner that only reports can stand on its own.
    /// These sit after the message and before the close button, which stays last so
    /// that dismissing lives in the same place on every banner.
    /// </remarks>
    [Parameter]
    public RenderFragment? Actions { get; set; }

    /// <summary>
    /// Raised when the client closes the banner.
    /// </summary>
    /// <remarks>
    /// The parent has to remove the banner, because the banner draws whether or not
    /// its parent holds the message it carries.
    /// </remarks>
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// Supplies the close button's label through the "Banner_Close" key, so each culture needs that
    /// entry.
    /// </summary>
    [Inject]
    IStringLocalizer<Banner> Localized { get; set; } = null!;

    /// <summary>
    /// For example, an inline Error banner gets "banner banner-error banner-inline".
    /// </summary>
    string Classes
        => Inline ? $"banner {Tone} banner-inline" : $"banner {Tone}";

    /// <summary>
    /// Any value outside the four named kinds, such as an integer cast to BannerKind, throws while
    /// rendering rather than drawing an unstyled banner.
    /// </summary>
    string Tone => Kind switch
    {
        BannerKind.Info => "banner-info",
        BannerKind.Error => "banner-error",
        BannerKind.Warning => "banner-warning",
        BannerKind.Success => "banner-success",
        _ => throw new InvalidOperationException($"The kind {Kind} is not one a banner is drawn in.")
    };

    /// <summary>
    /// Built from the enum member's name, so Warning becomes "status/warning". Renaming a kind
    /// changes which icon is requested.
    /// </summary>
    string Glyph => "status/" + Kind.ToString().ToLowerInvariant();

    /// <summary>
    /// An error interrupts the client as it is happening, so it is announced to
    /// assistive technology as soon as the banner appears.
    /// </summary>
    string Role => Kind is BannerKind.Error ? "alert" : "status";
}
