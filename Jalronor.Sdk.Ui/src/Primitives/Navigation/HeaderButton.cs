/*
 * Renders an icon-only header button inside a Tooltip that shows its label, and exposes the
 * rendered button so callers can focus it or anchor a popup to it. BuildRenderTree gives the
 * Tooltip a child fragment. The Tooltip calls it with a TooltipTarget, and that target's
 * DescribedBy id is written onto the button. The element reference capture stores the rendered
 * button in _button, which Element and FocusAsync read, so both refer to the real button only once
 * a render has captured it. Clicks are handed to OnClick.
 */
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Primitives.Navigation;

public sealed class HeaderButton : ComponentBase
{
    /// <summary>
    /// Filled by the reference capture inside the tooltip's child content on each render.
    /// </summary>
    private ElementReference _button;

    [Parameter, EditorRequired] public required string Icon { get; set; }
    [Parameter, EditorRequired] public required string Label { get; set; }
    [Parameter] public string? Id { get; set; }
    /// <summary>
    /// Null marks a button that opens nothing, so neither aria-haspopup nor aria-expanded is
    /// written; true or false makes it a popup trigger that reports its state.
    /// </summary>
    [Parameter] public bool? Expanded { get; set; }

    /// <summary>React to the click; toggling what it does is left to whoever renders this.</summary>
    [Parameter] public EventCallback OnClick { get; set; }

    /// <summary>The reference a popup anchors to.</summary>
    public ElementReference? Element => _button;

    public ValueTask FocusAsync() => _button.FocusAsync();

    /// <summary>
    /// Turns the nullable state into aria-expanded text; null stays null so Blazor leaves the
    /// attribute out rather than writing an empty value.
    /// </summary>
    private static string? Said(bool? state) => state switch
    {
        true => "true",
        false => "false",
        null => null
    };

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<Tooltip>(0);
        builder.AddComponentParameter(1, "Text", Label);
        // target carries what the tooltip supplies to the button it wraps, here the description id.
        builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<TooltipTarget>)((target) => (Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder content) =>
        {
            content.OpenElement(3, "button");
            content.AddAttribute(4, "type", "button");
            content.AddAttribute(5, "id", Id);
            content.AddAttribute(6, "class", "header-button");
            // The label is both the tooltip text and the accessible name, since the button itself
            // shows only an icon.
            content.AddAttribute(7, "aria-label", Label);
            content.AddAttribute(8, "aria-describedby", target.DescribedBy);
            // For example, Expanded=false gives aria-haspopup="true" with aria-expanded="false",
            // and Expanded=null gives neither attribute.
            content.AddAttribute(9, "aria-haspopup", !Expanded.HasValue ? null : "true");
            content.AddAttribute(10, "aria-expanded", Said(Expanded));
            // Adapts the parameterless OnClick to the MouseEventArgs callback that onclick
            // expects; the event arguments are not passed on to the handler.
            content.AddAttribute(11, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick));
            content.AddElementReferenceCapture(12, (Microsoft.AspNetCore.Components.ElementReference reference) => { _button = reference; });
            content.OpenElement(13, "span");
            content.AddAttribute(14, "class", "header-button-face");
            content.OpenElement(15, "span");
            content.AddAttribute(16, "class", "header-glyph");
            content.OpenComponent<Primitives.Icons.Icon>(17);
            content.AddComponentParameter(18, "Name", Icon);
            content.AddComponentParameter(19, "Size", Primitives.Icons.IconSize.Medium);
            content.CloseComponent();
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
