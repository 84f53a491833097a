/*
 * Confirms deleting one or many resources of any kind, collects a propagation choice and an
 * optional grace period, and passes them to the caller as a DeletionChoice. The caller supplies
 * the names (trimmed by NamedOf), the total count and a message. Once the caller sets Done, the
 * dialog shows progress, disables the radios, the field and both buttons, and ignores dismissal.
 * Each edit of the grace text is checked again through DeletionViews.TryReadGracePeriod, and
 * DeleteAsync reads it again before raising OnDelete. The tree is built by hand, split into
 * content, field and button fragments whose sequence numbers run in one ascending range.
 */
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Ui.Components.Help;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Jalronor.Sdk.Desktop.Ui.Components.Help;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;

namespace ZenvoMex.Ui.Components.Overlays;

/// <summary>What a deletion dialog collected: how dependents are treated and how long the API server waits.</summary>
public sealed record DeletionChoice
{
    /// <summary>Which dependents go with the resource.</summary>
    public required DeletionPropagation Propagation { get; init; }

    /// <summary>Seconds the API server waits before deleting. Nothing = the kind's own default.</summary>
    public int? GracePeriodSeconds { get; init; }
}

/// <summary>The confirmation before resources are deleted. Background is the API server's default; foreground and orphan are offered beside it, and a pod is not asked at all. The kind's noun and plural arrive as parameters, because the same dialog confirms every kind.</summary>
public sealed partial class DeleteDialog : ComponentBase
{
    /// <summary>The most names a confirmation lists.</summary>
    public const int MostNamed = 10;

    /// <summary>
    /// Each instance draws fresh GUIDs, so the dialog id, the radio group name and the field id
    /// stay distinct when several dialogs exist; the "N" format gives 32 hex digits without
    /// hyphens.
    /// </summary>
    private readonly string _id = $"delete-dialog-{Guid.NewGuid():N}";
    private readonly string _group = $"delete-dialog-dependents-{Guid.NewGuid():N}";
    private readonly string _fieldId = $"delete-dialog-grace-{Guid.NewGuid():N}";
    /// <summary>
    /// Holds the enum's default value until Choose runs, and is not used when the resources are
    /// pods.
    /// </summary>
    private DeletionPropagation _propagation;
    /// <summary>
    /// Set on every edit by Type and on a failed read by DeleteAsync. It drives both the field's
    /// error text and the disabled confirm button.
    /// </summary>
    private bool _invalid;
    private string _text = string.Empty;

    /// <summary>The kind's noun.</summary>
    [Parameter, EditorRequired]
    public required string Kind { get; set; }

    /// <summary>The kind's plural.</summary>
    [Parameter, EditorRequired]
    public required string Kinds { get; set; }

    /// <summary>The names listed, at most <see cref="MostNamed"/>.</summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<string> Named { get; set; }

    /// <summary>How many resources are deleted.</summary>
    [Parameter, EditorRequired]
    public required int Count { get; set; }

    /// <summary>The text explaining the deletion.</summary>
    [Parameter, EditorRequired]
    public required LocalizedString Message { get; set; }

    /// <summary>Whether the resources are pods.</summary>
    [Parameter]
    public bool IsPod { get; set; }

    /// <summary>How many are deleted so far; nothing while none is running.</summary>
    [Parameter]
    public int? Done { get; set; }

    /// <summary>Whether a deletion is running: only then is there a count of those done.</summary>
    private bool Deleting => Done is not null;

    /// <summary>
    /// Raised with the collected choices once the grace text reads. The dialog never sets Done
    /// itself, so the caller has to pass Done back to show progress and lock the dialog.
    /// </summary>
    [Parameter]
    public EventCallback<DeletionChoice> OnDelete { get; set; }

    /// <summary>
    /// Raised by the Cancel button and by DismissAsync. The button is disabled while deleting, and
    /// DismissAsync checks Deleting itself.
    /// </summary>
    [Parameter]
    public EventCallback OnCancel { get; set; }

    [Inject]
    private IStringLocalizer<DeleteDialog> Text { get; set; } = default!;

    [Inject]
    private HelpTopics Topics { get; set; } = default!;

    /// <summary>
    /// When Count is 1, the title takes Named[0], so a single deletion needs at least one name in
    /// Named. With Count 3 it uses the many form with 3 and the plural.
    /// </summary>
    private string Title => Count == 1
        ? Text["DeleteDialog_Title", Kind, Named[0]]
        : Text["DeleteDialog_Title_Many", Count, Kinds];

    /// <summary>The first <see cref="MostNamed"/> of <paramref name="names"/>, in order. The dialog itself counts the remainder, and that is why a caller needs one list and no count of its own.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="names"/> is <see langword="null"/>.</exception>
    public static IReadOnlyList<string> NamedOf(IReadOnlyList<string> names)
    {
        ArgumentNullException.ThrowIfNull(names);
        // The length is capped by Math.Min: 25 names give an array of 10, and 4 names give 4. The
        // result is a new array filled by index, not the caller's list.
        var most = new string[Math.Min(names.Count, MostNamed)];
        for (var index = 0; index < most.Length; index++)
        {
            most[index] = names[index];
        }
        return most;
    }
    /// <summary>
    /// Built from _id so that the radiogroup's aria-labelledby and the label span's id always
    /// match.
    /// </summary>
    private string GroupLabelId => _id + "-dependents";

    private LocalizedString? Fault => _invalid ? Text["DeleteDialog_GracePeriod_Invalid"] : null;

    /// <summary>The three propagation choices, each with its label and hint.</summary>
    private IReadOnlyList<(DeletionPropagation Value, string Label, string Hint)> Propagations =>
    [
        (DeletionPropagation.Background, Text["DeleteDialog_Background"], Text["DeleteDialog_Background_Hint"]),
        (DeletionPropagation.Foreground, Text["DeleteDialog_Foreground"], Text["DeleteDialog_Foreground_Hint"]),
        (DeletionPropagation.Orphan, Text["DeleteDialog_Orphan"], Text["DeleteDialog_Orphan_Hint"]),
    ];

    /// <summary>Scrim, Escape and close all mean cancel — ignored while the deletion runs.</summary>
    private Task DismissAsync() => Deleting ? Task.CompletedTask : OnCancel.InvokeAsync();

    /// <summary>
    /// Only stores the value; the render after the event marks the matching radio as checked.
    /// </summary>
    private void Choose(DeletionPropagation propagation) => _propagation = propagation;

    private void Type(string text)
    {
        _text = text;
        // Checked on every change so that the error and the confirm button follow the text as it
        // is typed. The parsed value is discarded here and read again in DeleteAsync.
        _invalid = !DeletionViews.TryReadGracePeriod(text, out _);
    }

    /// <summary>
    /// Enter in the field goes through DeleteAsync, which is not covered by the disabled confirm
    /// button, so DeleteAsync repeats its own guards. Any other key does nothing.
    /// </summary>
    private Task KeyAsync(KeyboardEventArgs key) =>
        key.Key == "Enter" ? DeleteAsync() : Task.CompletedTask;

    private Task DeleteAsync()
    {
        // Stops a second submission while one runs, for example Enter pressed while Done is set.
        if (Deleting)
        {
            return Task.CompletedTask;
        }
        // Reads _text again rather than trusting _invalid, because Enter reaches this method
        // without the button. A failed read marks the field invalid and raises nothing.
        if (!DeletionViews.TryReadGracePeriod(_text, out int? seconds))
        {
            _invalid = true;
            return Task.CompletedTask;
        }
        return OnDelete.InvokeAsync(new()
        {
            // A pod HAS no dependents to propagate to, so the question answers itself.
            Propagation = IsPod ? DeletionPropagation.Background : _propagation,
            GracePeriodSeconds = seconds,
        });
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Busy follows Deleting. The help callback comes from Topics for the delete topic, and
        // cancel is routed through DismissAsync. Sequence numbers are fixed per call site, as
        // Blazor's diffing expects: 6–73 for content and field, 74 for the Buttons attribute, and
        // 75–86 for the buttons.
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", Title);
        builder.AddComponentParameter(2, "Busy", Deleting);
        builder.AddComponentParameter(3, "OnHelp", EventCallback.Factory.Create(this, Topics.HelpFor(TelnerixHelp.Delete)));
        builder.AddComponentParameter(4, "OnCancel", EventCallback.Factory.Create(this, DismissAsync));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderContent);
        builder.AddAttribute(74, "Buttons", (RenderFragment)RenderButtons);
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "delete-dialog");
        builder.AddAttribute(8, "data-count", Count);

        builder.OpenElement(10, "p");
        builder.AddAttribute(11, "class", "delete-dialog-text");
        // Puts the localization key name next to the rendered text.
        builder.AddAttribute(12, "data-message", Message.Name);
        builder.AddContent(14, Message.Value);
        builder.CloseElement();

        // A single deletion already names its resource in the title, so the list appears only for
        // several.
        if (Count > 1)
        {
            // Counts Named rather than Count. With Count 25 and ten names, this gives ten items
            // plus a "more" item carrying 15.
            var shown = Named.Count;
            builder.OpenElement(15, "ul");
            builder.AddAttribute(16, "class", "delete-dialog-names");
            builder.AddAttribute(17, "aria-label", Title);
            for (var index = 0; index < shown; index++)
            {
                builder.OpenElement(19, "li");
                // Items are keyed by position, so the diff matches them index by index.
                builder.SetKey(index);
                builder.AddContent(21, Named[index]);
                builder.CloseElement();
            }
            if (Count > shown)
            {
                builder.OpenElement(22, "li");
                builder.AddAttribute(23, "class", "delete-dialog-more");
                builder.AddAttribute(24, "data-more", Count - shown);
                builder.AddContent(26, Text["DeleteDialog_More", Count - shown].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Pods get no propagation group; DeleteAsync sends Background for them whatever
        // _propagation holds.
        if (!IsPod)
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "delete-dialog-dependents");
            builder.AddAttribute(29, "role", "radiogroup");
            builder.AddAttribute(30, "aria-labelledby", GroupLabelId);

            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "delete-dialog-group-label");
            builder.AddAttribute(34, "id", GroupLabelId);
            builder.AddContent(36, Text["DeleteDialog_Dependents"].Value);
            builder.CloseElement();

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "delete-dialog-radios");
            foreach (var option in Propagations)
            {
                builder.OpenComponent<RadioButton>(41);
                builder.AddComponentParameter(42, "Name", _group);
                // The value is passed as the enum member's name. Checked compares the stored enum
                // value directly, not this string.
                builder.AddComponentParameter(43, "Value", option.Value.ToString());
                builder.AddComponentParameter(44, "Label", option.Label);
                builder.AddComponentParameter(45, "Hint", option.Hint);
                builder.AddComponentParameter(46, "Checked", _propagation == option.Value);
                builder.AddComponentParameter(47, "Disabled", Deleting);
                // The foreach variable is fresh on each iteration, so each radio's callback
                // selects its own option.
                builder.AddComponentParameter(48, "OnSelect", EventCallback.Factory.Create(this, () => Choose(option.Value)));
                builder.SetKey(option.Value);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.OpenComponent<LabelledInput>(49);
        builder.AddComponentParameter(50, "Label", Text["DeleteDialog_GracePeriod"].Value);
        builder.AddComponentParameter(51, "For", _fieldId);
        builder.AddAttribute(52, "ChildContent", (RenderFragment)RenderField);
        builder.CloseComponent();

        // Shown only while a deletion runs: Done 4 with Count 10 gives a bar at 4 of a maximum of
        // 10.
        if (Done is int done)
        {
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "delete-dialog-progress");
            builder.OpenComponent<ProgressBar>(70);
            builder.AddComponentParameter(71, "Value", (double?)done);
            builder.AddComponentParameter(72, "Maximum", (double)Count);
            builder.AddComponentParameter(73, "Label", Text["DeleteDialog_Progress", done, Count].Value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderField(RenderTreeBuilder builder)
    {
        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "delete-dialog-field");
        builder.AddAttribute(55, "data-refusal", Fault?.Name);
        // The handler sits on the wrapping div, so it catches Enter as the key event bubbles up
        // from the text field inside.
        builder.AddAttribute(56, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyAsync));
        builder.OpenComponent<TextField>(58);
        builder.AddComponentParameter(59, "Id", _fieldId);
        builder.AddComponentParameter(60, "Label", Text["DeleteDialog_GracePeriod_Name"].Value);
        builder.AddComponentParameter(61, "Value", _text);
        builder.AddComponentParameter(62, "ValueChanged", EventCallback.Factory.Create<string>(this, Type));
        builder.AddComponentParameter(63, "Placeholder", Text["DeleteDialog_GracePeriod_Placeholder"].Value);
        builder.AddComponentParameter(64, "Disabled", Deleting);
        builder.AddComponentParameter(65, "Error", Fault?.Value);
        // The pod hint appears only for pods; other kinds pass null and show no hint.
        builder.AddComponentParameter(66, "Hint", IsPod ? Text["DeleteDialog_GracePeriod_Pod"].Value : null);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Button>(75);
        builder.AddComponentParameter(76, "data-action", "cancel");
        builder.AddComponentParameter(77, "Label", Text["DeleteDialog_Cancel"].Value);
        builder.AddComponentParameter(78, "Disabled", Deleting);
        // Calls OnCancel directly rather than DismissAsync; being disabled while deleting covers
        // the same case.
        builder.AddComponentParameter(79, "OnClick", EventCallback.Factory.Create(this, OnCancel));
        builder.CloseComponent();

        builder.OpenComponent<Button>(81);
        builder.AddComponentParameter(82, "data-action", "confirm");
        builder.AddComponentParameter(83, "Label", Text["DeleteDialog_Confirm"].Value);
        builder.AddComponentParameter(84, "Variant", ButtonVariant.Destructive);
        // Confirm is disabled for unreadable grace text as well as during deletion, while Cancel
        // is disabled only during deletion.
        builder.AddComponentParameter(85, "Disabled", _invalid || Deleting);
        builder.AddComponentParameter(86, "OnClick", EventCallback.Factory.Create(this, DeleteAsync));
        builder.CloseComponent();
    }

}
