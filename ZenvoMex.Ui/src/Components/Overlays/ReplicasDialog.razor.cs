/*
 * Turns the count a user types into a scale request for the parent component. The typed text lives
 * in _text and is parsed by WorkloadViews.ReplicasOf twice: once to decide whether the count is
 * unchanged, and once in ScaleAsync to get the number passed to OnScale. The field can show an
 * error from two sources. A local parse failure always wins over the parent's Refusal. The refusal
 * hides once the user types and shows again when a different refusal arrives. The parent owns
 * Sending and Refusal; the dialog only reads them and raises OnScale or OnCancel.
 */
using System.Globalization;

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

/// <summary>
///     Scales a workload to the typed count: a deployment's replicas, or a job's parallelism.
///     The dialog refuses a number that is not a count and does not send a count already set;
///     it warns when another controller may hold the count back. What it cannot see, the
///     server refuses.
/// </summary>
/// <param name="Sending">Holds the buttons and the field while the scale is asked.</param>
/// <param name="Refusal">Names the server's refusal when there is one.</param>
/// <param name="OnScale">Asks for the count.</param>
/// <param name="OnCancel">Closes the dialog.</param>
public sealed class ReplicasDialog : ComponentBase
{
    private const string ScopeAttribute = "b-fjorj6emz4";

    /// <summary>
    /// Unique per instance, so the label's For and the field's Id pair up even when more than one
    /// dialog is rendered.
    /// </summary>
    private readonly string _fieldId = $"replicas-{Guid.NewGuid():N}";
    private string _text = string.Empty;
    private bool _invalid;
    private bool _typedSinceTheRefusal;
    /// <summary>
    /// Last Refusal seen by OnParametersSet, kept so a newly arrived refusal can be told apart from
    /// one already shown.
    /// </summary>
    private string? _refusal;

    [Parameter, EditorRequired]
    public required string Name { get; set; }

    /// <summary>
    ///     The replica count now set, so a count already reached is not sent again.
    /// </summary>
    [Parameter]
    public int Current { get; set; }

    /// <summary>
    ///     The replica controller to name in the warning that the count may be held back.
    /// </summary>
    [Parameter]
    public string? Owner { get; set; }

    /// <summary>
    ///     Whether the count requested is replicas or parallelism.
    /// </summary>
    [Parameter]
    public ResourceScaling Scaling { get; set; } = ResourceScaling.Replicas;

    [Parameter]
    public bool Sending { get; set; }

    [Parameter]
    public string? Refusal { get; set; }

    [Parameter]
    public EventCallback<int> OnScale { get; set; }

    [Parameter]
    public EventCallback OnCancel { get; set; }

    [Inject]
    private IStringLocalizer<ReplicasDialog> Text { get; set; } = null!;

    [Inject]
    private HelpTopics Topics { get; set; } = null!;

    /// <summary>
    /// A parse failure outranks the server's refusal, so the field shows at most one message.
    /// </summary>
    private string? Error => Fault?.Value ?? ShownRefusal;

    private LocalizedString? Fault => _invalid ? Text["ReplicasDialog_Invalid"] : null;

    private string? ShownRefusal => _typedSinceTheRefusal ? null : Refusal;

    private string Label => Scaling == ResourceScaling.Parallelism
        ? Text["ReplicasDialog_Parallelism"]
        : Text["ReplicasDialog_Replicas"];

    private string FieldName => Scaling == ResourceScaling.Parallelism
        ? Text["ReplicasDialog_Parallelism_Name"]
        : Text["ReplicasDialog_Replicas_Name"];

    private string HelpTopic => Scaling == ResourceScaling.Parallelism
        ? TelnerixHelp.Parallelism
        : TelnerixHelp.Scale;

    /// <summary>
    /// The job hint appears only for parallelism, and the owner warning only when OwnerWarning can
    /// split Owner. Each entry carries its resource key and owner, which RenderBody writes out as
    /// data attributes.
    /// </summary>
    private IReadOnlyList<(LocalizedString Message, string? Owner)> Hints
    {
        get
        {
            (LocalizedString, string?)[] job = Scaling == ResourceScaling.Parallelism
                ? new[] { (Text["ReplicasDialog_JobHint"], (string?)null) }
                : Array.Empty<(LocalizedString, string?)>();
            LocalizedString? warning = OwnerWarning;
            (LocalizedString, string?)[] owned = warning is not null
                ? new[] { (warning, Owner) }
                : Array.Empty<(LocalizedString, string?)>();
            return [.. job, .. owned];
        }
    }

    /// <summary>
    /// ReplicasOf yields a nullable count. Unreadable text gives null, which never equals Current.
    /// The confirm button therefore stays enabled, and a click marks the text invalid instead of
    /// silently doing nothing.
    /// </summary>
    private bool Unchanged => WorkloadViews.ReplicasOf(_text) == Current;

    private LocalizedString? OwnerWarning
    {
        get
        {
            // Owner must hold a slash with text on both sides. For "a/b" the slash is at 1 and 1 <
            // 2, giving "a" and "b". For "a/" or "/b" the test fails, and a null Owner gives -1;
            // all three produce no warning.
            int slash = Owner?.IndexOf('/', StringComparison.Ordinal) ?? -1;
            return slash > 0 && slash < Owner!.Length - 1
                ? Text["ReplicasDialog_Owner", Owner[..slash], Owner[(slash + 1)..]]
                : null;
        }
    }

    /// <summary>
    /// Seeded with invariant digits, so the field starts equal to Current and the confirm button
    /// starts disabled. A later change to Current does not reset the text.
    /// </summary>
    protected override void OnInitialized() =>
        _text = Current.ToString(CultureInfo.InvariantCulture);

    protected override void OnParametersSet()
    {
        // Only a refusal that differs from the last one re-shows it. Because ScaleAsync clears
        // _refusal, the same refusal text returned after a new attempt counts as new.
        if (!string.Equals(_refusal, Refusal, StringComparison.Ordinal))
        {
            _refusal = Refusal;
            _typedSinceTheRefusal = false;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", (string)Text["ReplicasDialog_Title", Name]);
        builder.AddComponentParameter(2, "Busy", Sending);
        builder.AddComponentParameter(3, "OnHelp", EventCallback.Factory.Create(this, Topics.HelpFor(HelpTopic)));
        builder.AddComponentParameter(4, "OnCancel", EventCallback.Factory.Create(this, OnCancel));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderBody);
        // Each call site keeps a fixed sequence number across renders, including inside RenderBody
        // and RenderButtons; renumbering them changes how renders are matched.
        builder.AddAttribute(32, "Buttons", (RenderFragment)RenderButtons);
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenComponent<LabelledInput>(6);
        builder.AddComponentParameter(7, "Label", Label);
        builder.AddComponentParameter(8, "For", _fieldId);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)RenderField);
        builder.CloseComponent();

        if (Hints.Count > 0)
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "replicas-dialog-hints");
            builder.AddAttribute(27, ScopeAttribute);
            foreach ((LocalizedString message, string? owner) in Hints)
            {
                builder.OpenComponent<Hint>(28);
                builder.AddComponentParameter(29, "data-message", message.Name);
                builder.AddComponentParameter(30, "data-owner", owner);
                builder.AddComponentParameter(31, "Text", message.Value);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
    }

    private void RenderField(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "replicas-dialog-field");
        builder.AddAttribute(12, "data-scaling", Scaling);
        builder.AddAttribute(13, "data-refusal", Fault?.Name);
        // The refused state is marked only while the refusal is actually visible, not when a parse
        // failure is displacing it.
        builder.AddAttribute(14, "data-state", Fault is null && ShownRefusal is not null ? "refused" : null);
        // Enter anywhere inside the wrapper calls ScaleAsync, which repeats the button's Sending
        // and Unchanged checks, so the key cannot get past a disabled confirm.
        builder.AddAttribute(15, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyAsync));
        builder.AddAttribute(16, ScopeAttribute);

        builder.OpenComponent<TextField>(17);
        builder.AddComponentParameter(18, "Id", _fieldId);
        builder.AddComponentParameter(19, "Label", FieldName);
        builder.AddComponentParameter(20, "Value", _text);
        builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<string>(this, Type));
        builder.AddComponentParameter(22, "Error", Error);
        builder.AddComponentParameter(23, "Disabled", Sending);
        // Shows the current count with group separators in the user's culture, for example 1200 as
        // "1,200" under en-US, while _text keeps plain digits.
        builder.AddComponentParameter(24, "Hint",
            (string)Text["ReplicasDialog_Current", Current.ToString("N0", CultureInfo.CurrentCulture)]);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Button>(33);
        builder.AddComponentParameter(34, "data-action", "cancel");
        builder.AddComponentParameter(35, "Label", (string)Text["ReplicasDialog_Cancel"]);
        builder.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create(this, OnCancel));
        builder.CloseComponent();

        builder.AddMarkupContent(37, "\r\n        ");

        builder.OpenComponent<Button>(38);
        builder.AddComponentParameter(39, "data-action", "confirm");
        builder.AddComponentParameter(40, "Label", (string)Text["ReplicasDialog_Confirm"]);
        builder.AddComponentParameter(41, "Variant", default(ButtonVariant));
        // Disabled while a request is pending or when the typed count equals Current.
        builder.AddComponentParameter(42, "Disabled", Sending || Unchanged);
        builder.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create(this, ScaleAsync));
        builder.CloseComponent();
    }

    /// <summary>
    /// Any keystroke clears the parse error and hides the shown refusal until the parent sends a
    /// different one.
    /// </summary>
    private void Type(string text)
    {
        _text = text;
        _invalid = false;
        _typedSinceTheRefusal = true;
    }

    private Task KeyAsync(KeyboardEventArgs key) =>
        key.Key == "Enter" ? ScaleAsync() : Task.CompletedTask;

    private async Task ScaleAsync()
    {
        // Repeats the confirm button's guard, because Enter reaches this method without going
        // through the button.
        if (Sending || Unchanged)
        {
            return;
        }
        if (WorkloadViews.ReplicasOf(_text) is not { } replicas)
        {
            _invalid = true;
            return;
        }

        // Both flags reset before the request, so a refusal coming back from this attempt is
        // treated as new and shown even if its text matches the previous one.
        _typedSinceTheRefusal = false;
        _refusal = null;
        await OnScale.InvokeAsync(replicas);
    }
}
