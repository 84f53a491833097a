using Jalronor.Sdk.Ui.Components.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Desktop.Ui.Components.Account;

/// <summary>A screen heading over a non-closable inline <see cref="Banner" /> notice — e.g. the non-commercial page,
/// the wrong-host screen, or a license server's reason. The heading labels the section; <see cref="Banner" /> carries
/// the message itself, optional extra copy follows, and the action buttons sit in a row underneath.</summary>
public sealed class AccountNotice : ComponentBase
{
    /// <summary>
    /// A fresh GUID per instance keeps the heading id unique when several notices share a page, so
    /// aria-labelledby always points to its own heading.
    /// </summary>
    private readonly string _id = $"account-notice-{Guid.NewGuid():N}";

    /// <summary>Colors the banner — <see cref="BannerKind.Error" /> for a failure, <see cref="BannerKind.Warning" /> (the
    /// default) for a heads-up.</summary>
    [Parameter]
    public BannerKind Kind { get; set; } = BannerKind.Warning;

    /// <summary>The screen heading, e.g. "This instance is deactivated" / "Trial expired" / "License declined".</summary>
    [Parameter, EditorRequired]
    public required string Title { get; set; }

    /// <summary>The banner message.</summary>
    [Parameter, EditorRequired]
    public required string Text { get; set; }

    /// <summary>Optional extra copy under the banner. Raw `RenderFragment`: markup passthrough.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>The action buttons (`Button` primitives), laid out in order.</summary>
    [Parameter]
    public RenderFragment? Buttons { get; set; }

    /// <summary>
    /// The section is labelled by this heading, so the id used on both elements must stay
    /// identical.
    /// </summary>
    private string TitleId => $"{_id}-title";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "account-notice");
        builder.AddAttribute(2, "aria-labelledby", TitleId);
        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "class", "account-notice-title");
        builder.AddAttribute(5, "id", TitleId);
        builder.AddContent(6, Title);
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n    ");
        builder.OpenComponent<Banner>(8);
        builder.AddComponentParameter(9, nameof(Banner.Kind), Kind);
        // Inline keeps the banner inside the section instead of floating, and it offers no close,
        // so the message stays while the screen is shown.
        builder.AddComponentParameter(10, nameof(Banner.Inline), true);
        builder.AddComponentParameter(11, nameof(Banner.Text), Text);
        builder.CloseComponent();
        // The wrapper is skipped when no copy is given, so no empty block adds spacing.
        if (ChildContent is not null)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "account-notice-text");
            builder.AddContent(14, ChildContent);
            builder.CloseElement();
        }

        // The button row is always rendered, even with no buttons, so the layout below the banner
        // stays the same on every notice.
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "account-notice-buttons");
        builder.AddContent(17, Buttons);
        builder.CloseElement();
        builder.CloseElement();
    }
}
