/*
 * Shows a one-time code inside an account notice as a read-only monospace field the person can
 * select or copy. A copy button reports its result beside it, and a second button tells the host
 * the person is done. CopyAsync stores the copy outcome in _copied, and the re-render that follows
 * picks a success or error hint from it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using KlipboardService = Jalronor.Sdk.Ui.Clipboard;

namespace Jalronor.Sdk.Desktop.Ui.Components.Account;

// The code that taking the freed seat permanently removed — the one moment the
// person must write it somewhere, and then never see it again.
public sealed class DeactivationCodeNotice : ComponentBase
{
    /// <summary>
    /// Null until the first copy attempt, so no hint shows; after that it holds whether the last
    /// write reached the clipboard.
    /// </summary>
    private bool? _copied;

    [Parameter, EditorRequired]
    public required string Code { get; set; }

    // The page that asked for it, said aloud as a section of the settings.
    [Parameter, EditorRequired]
    public required string Page { get; set; }

    [Parameter]
    public bool Forgetting { get; set; }

    [Parameter]
    public EventCallback OnReleased { get; set; }

    [Inject]
    private KlipboardService Clipboard { get; set; } = null!;

    [Inject]
    private IStringLocalizer<DeactivationCodeNotice> Text { get; set; } = null!;

    private async Task CopyAsync()
    {
        // The write's own true or false result is kept rather than assumed, so a refused clipboard
        // shows the error hint instead of a success.
        var wrote = await Clipboard.WriteAsync(Code, CancellationToken.None);

        _copied = wrote;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals that keep counting through the nested fragments,
        // from 0 to 30, so the renderer can match each frame across renders; reusing or reordering
        // them would make diffing pair the wrong frames.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "deactivation-code");
        builder.AddAttribute(2, "b-o4toop25uf");

        builder.OpenComponent<AccountNotice>(3);
        builder.AddComponentParameter(4, "Title", (string)Text["Deactivation_Title"]);
        // The sentence takes two arguments: first the localised name of the settings section, then
        // Page as the host passed it.
        builder.AddComponentParameter(5, "Text", (string)Text["Deactivation_Text", Text["Deactivation_Section"].Value, Page]);

        RenderFragment field = content =>
        {
            content.OpenComponent<TextField>(7);
            content.AddComponentParameter(8, "Label", (string)Text["Deactivation_Code_Name"]);
            content.AddComponentParameter(9, "Value", Code);
            content.AddComponentParameter(10, "ReadOnly", true);
            content.AddComponentParameter(11, "Monospace", true);
            content.AddComponentParameter(12, "Spellcheck", false);
            content.AddComponentParameter(13, "SelectsOnFocus", true);
            content.AddComponentParameter(14, "Rows", (int?)2);
            content.CloseComponent();
        };
        builder.AddAttribute(6, "ChildContent", field);

        RenderFragment buttons = content =>
        {
            content.OpenElement(16, "span");
            content.AddAttribute(17, "class", "deactivation-code-copy");
            content.AddAttribute(18, "b-o4toop25uf");

            content.OpenComponent<Button>(19);
            content.AddComponentParameter(20, "Label", (string)Text["Deactivation_Copy"]);
            content.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create(this, CopyAsync));
            content.CloseComponent();

            // The pattern skips the null state, so the hint appears only after a copy attempt and
            // then switches its text and status between copied and not copied.
            if (_copied is bool copied)
            {
                content.OpenComponent<Hint>(22);
                content.AddComponentParameter(23, "Text", copied ? (string)Text["Deactivation_Copied"] : (string)Text["Deactivation_NotCopied"]);
                content.AddComponentParameter(24, "Status", copied ? HintStatus.Success : HintStatus.Error);
                // role=status lets assistive technology announce the copy result without moving
                // focus.
                content.AddComponentParameter(25, "role", "status");
                content.CloseComponent();
            }

            content.CloseElement();
            content.AddMarkupContent(26, " ");

            content.OpenComponent<Button>(27);
            content.AddComponentParameter(28, "Label", (string)Text["Deactivation_Released"]);
            // While the host sets Forgetting, the release button is disabled and cannot raise
            // OnReleased again.
            content.AddComponentParameter(29, "Disabled", Forgetting);
            content.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create(this, OnReleased));
            content.CloseComponent();
        };
        builder.AddAttribute(15, "Buttons", buttons);

        builder.CloseComponent();
        builder.CloseElement();
    }
}
