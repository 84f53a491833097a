/*
 * Renders an account notice for a signed-in person without a plan, worded with the product name,
 * and offers next steps as buttons that each raise a host callback. Administers chooses both the
 * status line under the text and the button set. An administrator gets an owner message and a
 * subscribe offer; anyone else gets a member message and no subscribe button. While a check runs,
 * the host sets Checking, which disables the check again, non-commercial and sign out buttons.
 */
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Account;

// The first of the success-branch account panels: the key works, but the person
// holds no plan. Nothing wrong is said; the ways past the gate are offered here,
// where the person is.
public sealed class NoPlanPanel : ComponentBase
{
    [Parameter, EditorRequired]
    public required string Product { get; set; }

    /// <summary>
    /// True for a person who may buy the plan; both fragments read it in the same render, so the
    /// status line and the buttons always agree.
    /// </summary>
    [Parameter]
    public bool Administers { get; set; }

    // The verification is in flight right now: every offer waits where it is
    // until the answer lands.
    [Parameter]
    public bool Checking { get; set; }

    [Parameter]
    public EventCallback OnSubscribe { get; set; }

    [Parameter]
    public EventCallback OnCheckAgain { get; set; }

    [Parameter]
    public EventCallback OnUseNonCommercial { get; set; }

    [Parameter]
    public EventCallback OnSignOut { get; set; }

    [Inject]
    private IStringLocalizer<NoPlanPanel> Text { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "no-plan");
        builder.AddAttribute(2, "b-fcufmf8ozr");

        builder.OpenComponent<AccountNotice>(3);
        builder.AddComponentParameter(4, "Title", (string)Text["NoPlan_Title", Product]);
        builder.AddComponentParameter(5, "Text", (string)Text["NoPlan_Text", Product]);

        RenderFragment state = content =>
        {
            // The early return keeps exactly one span: the owner span carries data-state=owner and
            // the product name, and the member span carries data-state=member and no argument.
            if (Administers)
            {
                content.OpenElement(7, "span");
                content.AddAttribute(8, "data-state", "owner");
                content.AddAttribute(9, "b-fcufmf8ozr");
                content.AddContent(10, (string)Text["NoPlan_Owner", Product]);
                content.CloseElement();
                return;
            }

            content.OpenElement(11, "span");
            content.AddAttribute(12, "data-state", "member");
            content.AddAttribute(13, "b-fcufmf8ozr");
            content.AddContent(14, (string)Text["NoPlan_Member"]);
            content.CloseElement();
        };
        builder.AddAttribute(6, "ChildContent", state);

        RenderFragment buttons = content =>
        {
            // Only administrators get the subscribe button; for anyone else it is left out of the
            // tree rather than disabled.
            if (Administers)
            {
                content.OpenComponent<Button>(16);
                content.AddComponentParameter(17, "Label", (string)Text["NoPlan_Subscribe"]);
                content.AddComponentParameter(18, "Variant", ButtonVariant.Primary);
                content.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create(this, OnSubscribe));
                content.CloseComponent();
            }

            content.OpenComponent<Button>(20);
            content.AddComponentParameter(21, "Label", (string)Text["NoPlan_CheckAgain"]);
            // Check again takes the primary style only when Subscribe is absent, so each layout
            // has one primary button: for an administrator Subscribe is primary and Check again
            // secondary, and for a member Check again is primary.
            content.AddComponentParameter(22, "Variant", Administers ? ButtonVariant.Secondary : ButtonVariant.Primary);
            content.AddComponentParameter(23, "Disabled", Checking);
            content.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create(this, OnCheckAgain));
            content.CloseComponent();
            // The space markup keeps the inline buttons apart in the rendered HTML; the same step
            // follows the next button.
            content.AddMarkupContent(25, " ");

            content.OpenComponent<Button>(26);
            content.AddComponentParameter(27, "Label", (string)Text["NoPlan_NonCommercial"]);
            content.AddComponentParameter(28, "Disabled", Checking);
            content.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create(this, OnUseNonCommercial));
            content.CloseComponent();
            content.AddMarkupContent(30, " ");

            content.OpenComponent<Button>(31);
            content.AddComponentParameter(32, "Label", (string)Text["NoPlan_SignOut"]);
            content.AddComponentParameter(33, "Disabled", Checking);
            content.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create(this, OnSignOut));
            content.CloseComponent();
        };
        builder.AddAttribute(15, "Buttons", buttons);

        builder.CloseComponent();
        builder.CloseElement();
    }
}
