/*
 * Renders a status bar entry either as a clickable button or as plain text, depending on whether
 * OnClick has a handler. Kind chooses breadcrumb or widget styling. Expanded, when true, adds an
 * expanded class, and in the button form any non-null Expanded also writes the popup ARIA
 * attributes. Element and FocusAsync test the same OnClick condition, so without a handler there
 * is no element to anchor to and focusing does nothing.
 */
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Primitives.Navigation;

public sealed class StatusBarItem : ComponentBase
{
    private ElementReference _button;

    [Parameter, EditorRequired] public required string Text { get; set; }
    [Parameter] public StatusBarItemKind Kind { get; set; }
    [Parameter] public string? Id { get; set; }
    [Parameter] public bool? Expanded { get; set; }

    [Parameter] public EventCallback OnClick { get; set; }

    /// <summary>The reference a popup anchors to.</summary>
    public ElementReference? Element => OnClick.HasDelegate ? _button : null;

    /// <summary>
    /// Joins the class names and drops nulls through OfType&lt;string&gt;. For example, Breadcrumb
    /// with Expanded=true gives "status-bar-item status-bar-breadcrumb status-bar-item-expanded",
    /// and any other Kind gets status-bar-widget.
    /// </summary>
    private string Classes => string.Join(' ', new[] {
        "status-bar-item",
        Kind == StatusBarItemKind.Breadcrumb ? "status-bar-breadcrumb" : "status-bar-widget",
        Expanded == true ? "status-bar-item-expanded" : null,
    }.OfType<string>());

    /// <summary>
    /// Without a handler this completes at once instead of focusing a button that is not rendered.
    /// </summary>
    public ValueTask FocusAsync() => OnClick.HasDelegate
        ? _button.FocusAsync()
        : ValueTask.CompletedTask;

    private static string? Said(bool? state) => state switch
    {
        true => "true",
        false => "false",
        null => null
    };

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // The two branches use distinct sequence numbers, so Blazor's diff treats the button and
        // the span as different elements when a handler is added or removed.
        if (OnClick.HasDelegate)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "id", Id);
            builder.AddAttribute(2, "type", "button");
            builder.AddAttribute(3, "class", Classes);
            // As on HeaderButton, a null Expanded writes neither popup attribute; true or false
            // writes both.
            builder.AddAttribute(4, "aria-haspopup", !Expanded.HasValue ? null : "true");
            builder.AddAttribute(5, "aria-expanded", Said(Expanded));
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick));
            builder.AddElementReferenceCapture(7, (Microsoft.AspNetCore.Components.ElementReference reference) => { _button = reference; });
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "status-bar-item-text");
            builder.AddContent(10, Text);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // The plain form has no click handler, no ARIA popup attributes and no reference
            // capture.
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "id", Id);
            builder.AddAttribute(13, "class", Classes);
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "status-bar-item-text");
            builder.AddContent(16, Text);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
