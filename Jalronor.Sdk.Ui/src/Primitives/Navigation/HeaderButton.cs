using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Primitives.Navigation;

public sealed class HeaderButton : ComponentBase
{
    /// <summary>
    /// Set each render by the reference capture below; it stays default until the button has
    /// rendered once.
    /// </summary>
    private ElementReference _button;

    [Parameter, EditorRequired] public required string Icon { get; set; }
    [Parameter, EditorRequired] public required string Label { get; set; }
    [Parameter] public string? Id { get; set; }
    /// <summary>
    /// Null means the button opens no popup; true or false also turns on aria-haspopup.
    /// </summary>
    [Parameter] public bool? Expanded { get; set; }

    /// <summary>React to the click; toggling what it does is left to whoever renders this.</summary>
    [Parameter] public EventCallback OnClick { get; set; }

    /// <summary>The reference a popup anchors to.</summary>
    public ElementReference? Element => _button;

    /// <summary>
    /// Throws through the JS runtime if called before the first render has captured the button.
    /// </summary>
    public ValueTask FocusAsync() => _button.FocusAsync();

    /// <summary>
    /// Null maps to null so the attribute is left out rather than written as an empty string.
    /// </summary>
    private static string? Said(bool? state) => state switch
    {
        true => "true",
        false => "false",
        null => null
    };

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The button sits inside the tooltip so the tooltip can hand it the id to put in
        // aria-describedby.
        __builder.OpenComponent<Tooltip>(0);
        __builder.AddComponentParameter(1, "Text", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Label));
        // context carries what the tooltip supplies to its target, here the description id.
        __builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<TooltipTarget>)((context) => (Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
        {
            __builder2.OpenElement(3, "button");
            __builder2.AddAttribute(4, "type", "button");
            __builder2.AddAttribute(5, "id", Id);
            __builder2.AddAttribute(6, "class", "header-button");
            __builder2.AddAttribute(7, "aria-label", Label);
            __builder2.AddAttribute(8, "aria-describedby", context.DescribedBy);
            // Only a button given an Expanded value declares a popup; a plain action button omits
            // both attributes.
            __builder2.AddAttribute(9, "aria-haspopup", !Expanded.HasValue ? null : "true");
            __builder2.AddAttribute(10, "aria-expanded", Said(Expanded));
            // Created with this component as receiver so the component re-renders after the
            // caller's handler runs.
            __builder2.AddAttribute(11, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick));
            __builder2.AddElementReferenceCapture(12, (Microsoft.AspNetCore.Components.ElementReference __value) => { _button = __value; });
            __builder2.OpenElement(13, "span");
            __builder2.AddAttribute(14, "class", "header-button-face");
            __builder2.OpenElement(15, "span");
            __builder2.AddAttribute(16, "class", "header-glyph");
            __builder2.OpenComponent<Primitives.Icons.Icon>(17);
            __builder2.AddComponentParameter(18, "Name", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Icon));
            __builder2.AddComponentParameter(19, "Size", (object)Primitives.Icons.IconSize.Medium);
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }
}
