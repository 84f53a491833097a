using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Ui.Primitives.Navigation;

public sealed class StripeButton : ComponentBase
{
    /// <summary>
    /// Set each render by the reference capture below; it stays default until the button has
    /// rendered once.
    /// </summary>
    private ElementReference _button;

    [Parameter, EditorRequired] public required string Icon { get; set; }
    [Parameter, EditorRequired] public required string Label { get; set; }
    /// <summary>
    /// Drives the pressed state, the selected class and the icon tint together.
    /// </summary>
    [Parameter] public bool Selected { get; set; }

    /// <summary>
    /// Where the tooltip opens relative to the button, defaulting to <see cref="TooltipPlacement.Right"/>.
    /// </summary>
    [Parameter] public TooltipPlacement TooltipPlacement { get; set; } = TooltipPlacement.Right;

    /// <summary>React to the click; toggling what it does is left to whoever renders this.</summary>
    [Parameter] public EventCallback OnClick { get; set; }
    /// <summary>
    /// Given the event arguments so the handler can place a menu at the pointer.
    /// </summary>
    [Parameter] public EventCallback<MouseEventArgs> OnMenu { get; set; }

    /// <summary>Moves the keyboard focus onto the button.</summary>
    public ValueTask FocusAsync() => _button.FocusAsync();

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Tooltip>(0);
        __builder.AddComponentParameter(1, "Text", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Label));
        __builder.AddComponentParameter(2, "Placement", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<TooltipPlacement>(TooltipPlacement));
        __builder.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<TooltipTarget>)((context) => (Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
        {
            __builder2.OpenElement(4, "button");
            __builder2.AddAttribute(5, "type", "button");
            // Concatenating null gives "stripe-button " with a trailing space when the button is
            // not selected.
            __builder2.AddAttribute(6, "class", "stripe-button " + (Selected ? "stripe-button-selected" : null));
            __builder2.AddAttribute(7, "aria-label", Label);
            __builder2.AddAttribute(8, "aria-describedby", context.DescribedBy);
            // aria-pressed marks a toggle and is always written, so assistive tools announce the
            // off state too.
            __builder2.AddAttribute(9, "aria-pressed", Selected ? "true" : "false");
            __builder2.AddAttribute(10, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick));
            __builder2.AddAttribute(11, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, OnMenu));
            // The browser's own context menu is suppressed only when OnMenu has a handler;
            // otherwise right-click behaves normally.
            __builder2.AddEventPreventDefaultAttribute(12, "oncontextmenu", OnMenu.HasDelegate);
            __builder2.AddElementReferenceCapture(13, (Microsoft.AspNetCore.Components.ElementReference __value) => { _button = __value; });
            __builder2.OpenComponent<Primitives.Icons.Icon>(14);
            __builder2.AddComponentParameter(15, "Name", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Icon));
            __builder2.AddComponentParameter(16, "Size", (object)Primitives.Icons.IconSize.Medium);
            __builder2.AddComponentParameter(17, "Tinted", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Selected));
            __builder2.CloseComponent();
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }
}
