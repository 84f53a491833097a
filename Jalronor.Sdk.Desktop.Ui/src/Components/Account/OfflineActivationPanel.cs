using System;
using System.Threading;
using System.Threading.Tasks;

using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Account;

/// <summary>
/// Activates a product with an offline activation: the user takes the machine's offline code to a
/// product page, pastes the returned offline key, and activation proceeds.
/// </summary>
/// <remarks>
/// The code is shown in a read-only field with a copy button; the key is pasted into an editable
/// field. Activation stays disabled until a key is entered, so there is no "activate" press with
/// nothing to activate and no way to trigger it twice while it is in flight. A refused key keeps
/// the form intact, because discarding a long paste is the failure this panel exists to avoid.
/// </remarks>
public sealed class OfflineActivationPanel : ComponentBase
{
    /// <summary>
    /// A fresh GUID per instance keeps the title, code and key ids unique when more than one panel
    /// is on the page, so the aria-labelledby and For references always point into this panel.
    /// </summary>
    private readonly string _id = $"offline-activation-{Guid.NewGuid():N}";

    private string _key = string.Empty;
    /// <summary>
    /// Null until the first copy attempt, then true or false for whether the clipboard write
    /// succeeded; it picks the success or failure hint and is never reset, so the last result stays
    /// shown.
    /// </summary>
    private bool? _copied;

    /// <summary>Gets or sets the product being activated. Named in refusal messages, never as key material.</summary>
    [Parameter, EditorRequired] public required string Product { get; set; }

    /// <summary>Gets or sets the formatted offline code to show the user, or <see langword="null"/> when there is none yet.</summary>
    [Parameter] public string? Code { get; set; }

    /// <summary>
    /// Gets or sets the page the user takes the code to and returns their key from.
    /// </summary>
    [Parameter, EditorRequired] public required string Page { get; set; }

    /// <summary>Gets or sets a value indicating whether an activation attempt is in flight, which disables activating, opening a file and going back.</summary>
    [Parameter] public bool Busy { get; set; }

    /// <summary>Gets or sets why the last attempt was refused, or <see langword="null"/> when the form is fresh.</summary>
    [Parameter] public OfflineActivationRefusal? Refusal { get; set; }

    /// <summary>Gets or sets the handler invoked with the entered key when the user activates.</summary>
    [Parameter] public EventCallback<string> OnActivate { get; set; }

    /// <summary>Gets or sets the handler invoked when the user presses the open-file button.</summary>
    [Parameter] public EventCallback OnOpenFile { get; set; }

    /// <summary>Gets or sets the handler invoked when the user returns to another way of activating.</summary>
    [Parameter] public EventCallback OnBack { get; set; }

    /// <summary>
    /// Both services come from dependency injection before the first render; the null! only
    /// silences the compiler until then.
    /// </summary>
    [Inject] private Clipboard Clipboard { get; set; } = null!;
    [Inject] private IStringLocalizer<OfflineActivationPanel> Text { get; set; } = null!;

    private string TitleId => _id + "-title";
    private string CodeId => _id + "-code";
    private string KeyId => _id + "-key";
    /// <summary>
    /// Whitespace-only input counts as empty, so a stray space or newline from a paste does not
    /// enable activation; the key itself is passed on untrimmed.
    /// </summary>
    private bool Filled => !string.IsNullOrWhiteSpace(_key);

    /// <summary>
    /// Malformed and Signature share one message, and any value not listed falls back to it,
    /// so a refusal added later still shows a sentence instead of an empty alert.
    /// </summary>
    private string RefusalText(OfflineActivationRefusal refusal) => refusal switch
    {
        OfflineActivationRefusal.Malformed or OfflineActivationRefusal.Signature => Text["Offline_Refusal_NotAKey", Product],
        OfflineActivationRefusal.OtherProduct => Text["Offline_Refusal_OtherProduct"],
        OfflineActivationRefusal.NoFeature => Text["Offline_Refusal_NoFeature", Product],
        OfflineActivationRefusal.OtherMachine => Text["Offline_Refusal_OtherMachine"],
        OfflineActivationRefusal.OtherCode => Text["Offline_Refusal_OtherCode"],
        OfflineActivationRefusal.NotOffline => Text["Offline_Refusal_NotOffline"],
        OfflineActivationRefusal.Expired => Text["Offline_Refusal_Expired"],
        OfflineActivationRefusal.ClockBehind => Text["Offline_Refusal_ClockBehind"],
        OfflineActivationRefusal.Unreadable => Text["Offline_Refusal_Unreadable"],
        _ => Text["Offline_Refusal_NotAKey", Product],
    };

    private async Task CopyAsync()
    {
        // The copy button is already disabled without a code; this return covers a click that
        // arrives before that state renders.
        if (Code is null) return;

        // CancellationToken.None lets the write run to completion once started; the component has
        // no token of its own to pass.
        _copied = await Clipboard.WriteAsync(Code, CancellationToken.None);
    }

    /// <summary>
    /// The guard repeats the button's disabled state, so a click that arrives before a re-render
    /// with Busy or an emptied key still never reaches OnActivate; whitespace alone counts as
    /// empty.
    /// </summary>
    private Task ActivateAsync() => Busy || !Filled ? Task.CompletedTask : OnActivate.InvokeAsync(_key);

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers below are fixed literals and must stay constant per call site,
        // because Blazor's diffing matches elements and components by them across renders.
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "offline-activation");
        builder.AddAttribute(2, "aria-labelledby", TitleId);

        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "class", "offline-activation-title");
        builder.AddAttribute(5, "id", TitleId);
        builder.AddContent(6, Text["Offline_Title"].Value);
        builder.CloseElement();

        builder.OpenElement(7, "p");
        builder.AddAttribute(8, "class", "offline-activation-text");
        builder.AddContent(9, Emphasis.Of(Text["Offline_Text"].Value, Page, Text["Offline_Section"].Value));
        builder.CloseElement();

        builder.OpenComponent<FieldGroup>(10);
        builder.AddComponentParameter(11, "LabelWidth", "var(--space-account-label)");
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(group =>
        {
            group.OpenComponent<LabelledInput>(13);
            group.AddComponentParameter(14, "Label", Text["Offline_Code"].Value);
            group.AddComponentParameter(15, "For", CodeId);
            group.AddAttribute(16, "ChildContent", (RenderFragment)(input =>
            {
                input.OpenComponent<TextField>(17);
                input.AddComponentParameter(18, "Id", CodeId);
                input.AddComponentParameter(19, "Label", Text["Offline_Code_Name"].Value);
                input.AddComponentParameter(20, "Value", Code);
                input.AddComponentParameter(21, "ReadOnly", true);
                input.AddComponentParameter(22, "Monospace", true);
                input.AddComponentParameter(23, "Spellcheck", false);
                input.AddComponentParameter(24, "SelectsOnFocus", true);
                input.AddComponentParameter(25, "Rows", (int?)3);
                input.CloseComponent();

                input.OpenElement(26, "div");
                input.AddAttribute(27, "class", "offline-activation-copy");

                input.OpenComponent<Button>(28);
                input.AddComponentParameter(29, "Label", Text["Offline_Copy"].Value);
                // Copying needs a code, so the button waits for one rather than putting an empty
                // string on the clipboard.
                input.AddComponentParameter(30, "Disabled", Code is null);
                input.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create(this, new Func<Task>(CopyAsync)));
                input.CloseComponent();

                // The hint appears only after the user has tried to copy, and its status role lets
                // assistive technology announce the outcome.
                if (_copied is { } copied)
                {
                    input.OpenComponent<Hint>(32);
                    input.AddComponentParameter(33, "Text", copied ? Text["Offline_Copied"].Value : Text["Offline_NotCopied"].Value);
                    input.AddComponentParameter(34, "Status", copied ? HintStatus.Success : HintStatus.Error);
                    input.AddComponentParameter(35, "role", "status");
                    input.CloseComponent();
                }

                input.CloseElement();
            }));
            group.CloseComponent();

            group.OpenComponent<LabelledInput>(36);
            group.AddComponentParameter(37, "Label", Text["Offline_Key"].Value);
            group.AddComponentParameter(38, "For", KeyId);
            group.AddAttribute(39, "ChildContent", (RenderFragment)(input =>
            {
                input.OpenComponent<TextField>(40);
                input.AddComponentParameter(41, "Id", KeyId);
                input.AddComponentParameter(42, "Label", Text["Offline_Key_Name"].Value);
                input.AddComponentParameter(43, "Value", _key);
                // The field writes straight back to _key, and nothing here clears it, so a refused
                // attempt leaves the pasted key in place for correction.
                input.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { _key = value; }));
                input.AddComponentParameter(45, "Monospace", true);
                input.AddComponentParameter(46, "Spellcheck", false);
                input.AddComponentParameter(47, "Rows", (int?)4);
                input.CloseComponent();

                // A refusal is shown under the key field with role alert, so it is announced as
                // soon as the parent sets it, while the key stays editable beside it.
                if (Refusal is { } refusal)
                {
                    input.OpenElement(48, "div");
                    input.AddAttribute(49, "class", "offline-activation-refusal");
                    input.AddAttribute(50, "role", "alert");
                    input.OpenComponent<Hint>(51);
                    input.AddComponentParameter(52, "Text", RefusalText(refusal));
                    input.AddComponentParameter(53, "Status", HintStatus.Error);
                    input.CloseComponent();
                    input.CloseElement();
                }

                input.OpenElement(54, "div");
                input.AddAttribute(55, "class", "offline-activation-buttons");

                input.OpenComponent<Button>(56);
                input.AddComponentParameter(57, "Label", Text["Offline_Activate"].Value);
                input.AddComponentParameter(58, "Variant", ButtonVariant.Primary);
                // Busy disables activating to stop a second attempt in flight; an empty key
                // disables it so there is nothing to press.
                input.AddComponentParameter(59, "Disabled", Busy || !Filled);
                input.AddComponentParameter(60, "Busy", Busy);
                input.AddComponentParameter(61, "OnClick", EventCallback.Factory.Create(this, new Func<Task>(ActivateAsync)));
                input.CloseComponent();

                input.OpenComponent<Button>(62);
                input.AddComponentParameter(63, "Label", Text["Offline_OpenFile"].Value);
                // Opening a file is allowed with an empty key, because it is the other way to
                // supply one, but not while an attempt is running.
                input.AddComponentParameter(64, "Disabled", Busy);
                input.AddComponentParameter(65, "OnClick", OnOpenFile);
                input.CloseComponent();

                input.CloseElement();
            }));
            group.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(66, "div");
        builder.AddAttribute(67, "class", "offline-activation-links");
        builder.OpenComponent<Link>(68);
        builder.AddComponentParameter(69, "Label", Text["Offline_Back"].Value);
        // Going back is blocked during an attempt so the panel is not left while its result is
        // still coming.
        builder.AddComponentParameter(70, "Disabled", Busy);
        builder.AddComponentParameter(71, "OnClick", OnBack);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }
}
