/*
 * Renders a sign-in section that keeps the typed email and password inside the component and
 * passes them up only as a SignInRequest through OnSignIn. The other actions only invoke their
 * callbacks for the parent to handle. The parent controls what is shown through Sending, Refusal
 * and Ended. BuildRenderTree writes the markup by hand. AddBanner, AddField and AddLink each open
 * a region, so their own sequence numbers can start at zero without clashing with the caller's.
 * Enter in either text field reaches SubmitAsync through PressAsync, so it passes the same guard
 * as the button.
 */
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Identity.Contracts;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Localization;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Account;

/// <summary>Not signed in: sign in, sign up, forgot password, or keep working without a
/// subscription. The non-commercial path is reachable from here rather than hidden.</summary>
public sealed class SignInPanel : ComponentBase
{
    /// <summary>
    /// Product is formatted into the localized title text.
    /// </summary>
    [Parameter, EditorRequired] public required string Product { get; set; }

    /// <summary>
    /// While Sending is true the button is disabled and SubmitAsync ignores every request, so the
    /// parent should keep it set while a sign-in is in flight.
    /// </summary>
    [Parameter] public bool Sending { get; set; }
    /// <summary>
    /// A non-null Refusal shows an error banner and hides the Ended warning, even when Ended is
    /// also true.
    /// </summary>
    [Parameter] public string? Refusal { get; set; }
    [Parameter] public bool Ended { get; set; }

    [Parameter] public EventCallback<SignInRequest> OnSignIn { get; set; }
    [Parameter] public EventCallback OnSignUp { get; set; }
    [Parameter] public EventCallback OnForgotPassword { get; set; }
    [Parameter] public EventCallback OnUseNonCommercial { get; set; }
    [Parameter] public EventCallback OnActivateOffline { get; set; }

    [Inject] private DesktopHostKind Host { get; set; }
    [Inject] private IStringLocalizer<SignInPanel> Text { get; set; } = default!;

    /// <summary>
    /// Each instance gets a fresh GUID in N format (32 hex digits, no hyphens), so two panels on
    /// one page produce distinct ids for aria-labelledby and the label For links.
    /// </summary>
    private readonly string _id = $"sign-in-{Guid.NewGuid():N}";
    /// <summary>
    /// These fields are written by the ValueChanged callbacks built in AddField and read again on
    /// each render.
    /// </summary>
    private string _email = string.Empty, _password = string.Empty;
    private string TitleId => _id + "-title";
    private string EmailId => _id + "-email";
    private string PasswordId => _id + "-password";
    /// <summary>
    /// A whitespace-only email counts as empty, but any password character counts, so a password of
    /// a single space passes.
    /// </summary>
    private bool Filled => !string.IsNullOrWhiteSpace(_email) && _password.Length > 0;

    private Task SubmitAsync()
    {
        // This repeats the button's Disabled condition because the Enter path in PressAsync never
        // goes through the button.
        if (Sending || !Filled) return Task.CompletedTask;
        // Only the email is trimmed; the password is sent exactly as typed, so leading or trailing
        // spaces stay part of it.
        return OnSignIn.InvokeAsync(new SignInRequest { Email = _email.Trim(), Password = _password });
    }

    // A form posts when Enter is pressed in any of its fields; a desktop app has no form but
    // should behave the same, so Enter in either field submits.
    private Task PressAsync(KeyboardEventArgs key) =>
        key.Key == "Enter" ? SubmitAsync() : Task.CompletedTask;

    private string Say(string key) => Text[key];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "sign-in");
        builder.AddAttribute(2, "aria-labelledby", TitleId);

        builder.OpenElement(4, "h2");
        builder.AddAttribute(5, "class", "sign-in-title");
        builder.AddAttribute(6, "id", TitleId);
        builder.AddContent(7, (string)Text["SignIn_Title", Product]);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n    ");

        builder.OpenElement(9, "p");
        builder.AddAttribute(10, "class", "sign-in-text");
        builder.AddContent(11, Say("SignIn_Text"));
        builder.CloseElement();

        // The two banner branches use different sequence numbers, 12 and 13, so switching from a
        // warning to a refusal replaces the banner rather than patching it.
        if (Refusal != null)
            AddBanner(builder, 12, "refused", BannerKind.Error, Refusal);
        else if (Ended)
            AddBanner(builder, 13, "ended", BannerKind.Warning, Say("SignIn_Ended"));

        builder.OpenComponent<FieldGroup>(14);
        builder.AddComponentParameter(15, "LabelWidth", "var(--space-account-label)");
        builder.AddComponentParameter(16, "ChildContent", (RenderFragment)(fields =>
        {
            AddField(fields, 0, "SignIn_Email", "SignIn_Email_Name", EmailId, () => _email, value => _email = value, null);
            fields.AddMarkupContent(1, "\n        ");
            AddField(fields, 2, "SignIn_Password", "SignIn_Password_Name", PasswordId, () => _password, value => _password = value, TextFieldType.Password);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(17, "\n\n    ");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "sign-in-submit");
        builder.OpenComponent<Button>(20);
        builder.AddComponentParameter(21, "Label", Say("SignIn_Submit"));
        builder.AddComponentParameter(22, "Variant", ButtonVariant.Primary);
        // This is re-evaluated on every render, so the button becomes enabled as soon as typing
        // fills both fields.
        builder.AddComponentParameter(23, "Disabled", Sending || !Filled);
        builder.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create(this, SubmitAsync));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(25, "\n\n    ");

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "sign-in-links");
        AddLink(builder, 28, "SignIn_SignUp", true, OnSignUp);
        builder.AddMarkupContent(29, "\n        ");
        AddLink(builder, 30, "SignIn_ForgotPassword", true, OnForgotPassword);
        builder.AddMarkupContent(31, "\n        ");
        AddLink(builder, 32, "SignIn_NonCommercial", false, OnUseNonCommercial);
        // The offline link is left out only for the Browser host. Its sequence number stays fixed,
        // so adding or removing it does not disturb the links before it.
        if (Host != DesktopHostKind.Browser)
            AddLink(builder, 33, "SignIn_Offline", false, OnActivateOffline);
        builder.CloseElement();

        builder.CloseElement();
    }

    private static void AddBanner(RenderTreeBuilder builder, int sequence, string state, BannerKind kind, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sign-in-banner");
        builder.AddAttribute(2, "data-state", state);
        builder.OpenComponent<Banner>(3);
        builder.AddComponentParameter(4, "Kind", kind);
        builder.AddComponentParameter(5, "Inline", true);
        builder.AddComponentParameter(6, "Text", text);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddField(RenderTreeBuilder builder, int sequence, string labelKey, string nameKey, string id,
        Func<string> value, Action<string> changed, TextFieldType? type)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<LabelledInput>(0);
        builder.AddComponentParameter(1, "Label", Say(labelKey));
        builder.AddComponentParameter(2, "For", id);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(input =>
        {
            input.OpenComponent<TextField>(0);
            input.AddComponentParameter(1, "Id", id);
            input.AddComponentParameter(2, "Label", Say(nameKey));
            // The value is read through the delegate when the inner fragment renders, so it
            // reflects the field's current text.
            input.AddComponentParameter(3, "Value", value());
            // Because the receiver is this component, it re-renders after each change, which
            // refreshes Filled and the button's Disabled state.
            input.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, changed));
            // Type is passed only when given, so the email field keeps TextField's own default
            // type.
            if (type is { } kind) input.AddComponentParameter(5, "Type", kind);
            input.AddComponentParameter(6, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, PressAsync));
            input.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void AddLink(RenderTreeBuilder builder, int sequence, string labelKey, bool external, EventCallback onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<Link>(0);
        builder.AddComponentParameter(1, "Label", Say(labelKey));
        // External is set only when true; otherwise Link keeps its own default.
        if (external) builder.AddComponentParameter(2, "External", true);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create(this, onClick));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
