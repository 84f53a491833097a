/*
 * Renders an informational account notice saying this installation may be declared non-commercial
 * for the named product. Its body is the commercial-use text, and it has three buttons that raise
 * host callbacks. While Declaring is true, the use and back buttons are disabled, and the pricing
 * button stays active throughout.
 */
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Account;

// The second of the success-branch account panels: the person has no plan, and
// may declare this installation non-commercial in exchange for the license.
public sealed class NonCommercialPanel : ComponentBase
{
    [Parameter, EditorRequired]
    public required string Product { get; set; }

    [Parameter]
    public bool Declaring { get; set; }

    [Parameter]
    public EventCallback OnUse { get; set; }

    [Parameter]
    public EventCallback OnPricing { get; set; }

    [Parameter]
    public EventCallback OnBack { get; set; }

    [Inject]
    private IStringLocalizer<NonCommercialPanel> Text { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "non-commercial");
        builder.AddAttribute(2, "b-poklh61wfi");

        builder.OpenComponent<AccountNotice>(3);
        builder.AddComponentParameter(4, "Title", (string)Text["NonCommercial_Title"]);
        builder.AddComponentParameter(5, "Text", (string)Text["NonCommercial_Text", Product]);
        // The Info kind sets the banner's look; the other panels here leave Kind at the notice's
        // default.
        builder.AddComponentParameter(6, "Kind", BannerKind.Info);

        RenderFragment commercial = content =>
        {
            // The body is a plain localised sentence with no arguments, passed as text content
            // rather than as markup.
            content.AddContent(8, (string)Text["NonCommercial_Commercial"]);
        };
        builder.AddAttribute(7, "ChildContent", commercial);

        RenderFragment buttons = content =>
        {
            content.OpenComponent<Button>(10);
            content.AddComponentParameter(11, "Label", (string)Text["NonCommercial_Use"]);
            content.AddComponentParameter(12, "Variant", ButtonVariant.Primary);
            // Use is the primary action and, like Back, is disabled while Declaring is true, so
            // neither callback can be raised again until the host clears Declaring; Pricing has no
            // Disabled parameter and stays clickable.
            content.AddComponentParameter(13, "Disabled", Declaring);
            content.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create(this, OnUse));
            content.CloseComponent();
            content.AddMarkupContent(15, " ");

            content.OpenComponent<Button>(16);
            content.AddComponentParameter(17, "Label", (string)Text["NonCommercial_Pricing"]);
            content.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create(this, OnPricing));
            content.CloseComponent();
            content.AddMarkupContent(19, " ");

            content.OpenComponent<Button>(20);
            content.AddComponentParameter(21, "Label", (string)Text["NonCommercial_Back"]);
            content.AddComponentParameter(22, "Disabled", Declaring);
            content.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create(this, OnBack));
            content.CloseComponent();
        };
        builder.AddAttribute(9, "Buttons", buttons);

        builder.CloseComponent();
        builder.CloseElement();
    }
}
