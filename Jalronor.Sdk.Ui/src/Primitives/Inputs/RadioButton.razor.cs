/*
 * Renders one radio input inside a label, with its text and an optional hint below, and reports a
 * choice through OnSelect. The component never assigns Checked itself. The owner answers OnSelect
 * and passes the new Checked back, and buttons group in the browser by their shared Name.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Ui.Primitives.Inputs;

public sealed class RadioButton : ComponentBase
{
    private const string Scope = "b-m4hfrwai5w";

    /// <summary>The inline text after the control.</summary>
    [Parameter, EditorRequired] public required string Label { get; set; }

    /// <summary>The name that groups related buttons.</summary>
    [Parameter, EditorRequired] public required string Name { get; set; }

    /// <summary>Whether this button is the group's choice.</summary>
    [Parameter] public bool Checked { get; set; }

    /// <summary>The muted text below the label.</summary>
    [Parameter] public string? Hint { get; set; }

    /// <summary>Whether the button is disabled; nothing answers it.</summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>Attributes written onto the root element, such as a <c>data-field</c> a test finds it by.</summary>
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>Raised when the button is chosen.</summary>
    [Parameter] public EventCallback OnSelect { get; set; }

    /// <summary>
    /// Made once per instance. The N format gives 32 hex digits without hyphens, so each button's
    /// hint id stays distinct even when many buttons share a page.
    /// </summary>
    private readonly string _ownId = $"radio-button-{Guid.NewGuid():N}";

    private string HintId => _ownId + "-hint";

    /// <summary>
    /// While Disabled, the callback is dropped, so OnSelect stays silent even if a change event
    /// still arrives. The event's arguments go unused because a radio fires change only on becoming
    /// checked.
    /// </summary>
    private Task SelectAsync() => Disabled
        ? Task.CompletedTask
        : OnSelect.InvokeAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        // Written after the captured attributes, so it replaces any class passed in them. A
        // disabled button gets "radio-button radio-button-disabled" and an enabled one gets
        // "radio-button ", since null concatenates as empty.
        builder.AddAttribute(1, "class", "radio-button " + (Disabled ? "radio-button-disabled" : null));
        builder.AddAttribute(2, Scope);

        builder.OpenElement(3, "label");
        builder.AddAttribute(4, "class", "radio-button-row");
        builder.AddAttribute(5, Scope);

        builder.OpenElement(6, "input");
        builder.AddAttribute(7, "class", "radio-button-input");
        builder.AddAttribute(8, "type", "radio");
        builder.AddAttribute(9, "name", Name);
        // Booleans render as a present or absent attribute, so false leaves the input unchecked.
        builder.AddAttribute(10, "checked", Checked);
        builder.AddAttribute(11, "disabled", Disabled);
        builder.AddAttribute(12, "aria-checked", Checked ? "true" : "false");
        // A null value omits the attribute, so the input points at the hint's id only when the
        // hint block below is rendered.
        builder.AddAttribute(13, "aria-describedby", Hint == null ? null : HintId);
        builder.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SelectAsync));
        builder.AddAttribute(15, Scope);
        builder.CloseElement();

        builder.AddMarkupContent(16, "\n        ");

        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "radio-button-label");
        builder.AddAttribute(19, Scope);
        builder.AddContent(20, Label);
        builder.CloseElement();

        builder.CloseElement();

        // Only null skips the hint; an empty string still renders the wrapper and the Hint
        // component.
        if (Hint != null)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "radio-button-hint");
            builder.AddAttribute(23, Scope);
            builder.OpenComponent<Feedback.Hint>(24);
            builder.AddComponentParameter(25, "Text", Hint);
            builder.AddComponentParameter(26, "id", HintId);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
