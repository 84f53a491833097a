/*
 * Renders a labelled header button that announces a popup, showing an optional leading icon, the
 * label text and a chevron-down arrow. Unlike the icon-only header button it has no tooltip. It
 * always writes aria-haspopup, and writes aria-expanded as "true" or "false" from Expanded. Light
 * changes the button's classes and strips the header-glyph class from the icon and arrow spans.
 * The rendered button is captured into _button for Element and FocusAsync, and clicks are handed
 * to OnClick.
 */
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Primitives.Navigation;

public sealed class HeaderDropdown : ComponentBase
{
    private ElementReference _button;

    [Parameter, EditorRequired] public required string Label { get; set; }
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? Icon { get; set; }
    [Parameter] public bool Expanded { get; set; }
    [Parameter] public bool Light { get; set; }
    [Parameter] public EventCallback OnClick { get; set; }

    /// <summary>
    /// Light adds a modifier class next to the base class instead of replacing it, so the shared
    /// header-dropdown styling still applies.
    /// </summary>
    private string Classes => Light
        ? "header-dropdown header-dropdown-light"
        : "header-dropdown";

    /// <summary>
    /// Null in light mode, so the icon and arrow span classes built below get no glyph class;
    /// otherwise both gain header-glyph.
    /// </summary>
    private string? Glyph => Light ? null : "header-glyph";

    /// <summary>The reference a popup anchors to.</summary>
    public ElementReference? Element => _button;

    public ValueTask FocusAsync() => _button.FocusAsync();

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "id", Id);
        builder.AddAttribute(3, "class", Classes);
        builder.AddAttribute(4, "aria-haspopup", "true");
        // Expanded is a plain bool here, so aria-expanded is always present, unlike the nullable
        // form on HeaderButton.
        builder.AddAttribute(5, "aria-expanded", Expanded ? "true" : "false");
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick));
        // Reassigned on every render, keeping Element and FocusAsync pointed at the current
        // button.
        builder.AddElementReferenceCapture(7, (Microsoft.AspNetCore.Components.ElementReference reference) => { _button = reference; });
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "header-dropdown-face");
        // With no Icon the whole icon span is skipped, so the face holds only the label block and
        // sequence numbers 10 to 13 go unused for that render.
        if (Icon is not null)
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "header-dropdown-icon " + Glyph);
            builder.OpenComponent<Primitives.Icons.Icon>(12);
            builder.AddComponentParameter(13, "Name", Icon);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "header-dropdown-label");
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "header-dropdown-text");
        builder.AddContent(18, Label);
        builder.CloseElement();
        // Literal whitespace between the text and arrow spans, giving the same inline gap that
        // markup would.
        builder.AddMarkupContent(19, "\n            ");
        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", "header-dropdown-arrow " + Glyph);
        builder.OpenComponent<Primitives.Icons.Icon>(22);
        // A fixed icon name; the arrow does not change with Expanded.
        builder.AddComponentParameter(23, "Name", "general/chevronDown");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
