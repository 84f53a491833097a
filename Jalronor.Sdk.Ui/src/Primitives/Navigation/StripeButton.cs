/*
 * Renders an icon-only toggle button for a side stripe, inside a Tooltip whose placement defaults
 * to the right. Selected drives the selected class, aria-pressed and the icon's tint together.
 * Left clicks go to OnClick and right clicks go to OnMenu. The browser's own context menu is
 * suppressed only while OnMenu has a handler. The rendered button is captured into _button so
 * FocusAsync can move the keyboard focus to it.
 */
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Ui.Primitives.Navigation;

public sealed class StripeButton : ComponentBase
{
    private ElementReference _button;

    [Parameter, EditorRequired] public required string Icon { get; set; }
    [Parameter, EditorRequired] public required string Label { get; set; }
    [Parameter] public bool Selected { get; set; }

    /// <summary>
    /// Where the tooltip opens relative to the button, defaulting to <see cref="TooltipPlacement.Right"/>.
    /// </summary>
    [Parameter] public TooltipPlacement TooltipPlacement { get; set; } = TooltipPlacement.Right;

    /// <summary>React to the click; toggling what it does is left to whoever renders this.</summary>
    [Parameter] public EventCallback OnClick { get; set; }
    /// <summary>
    /// Receives the context-menu click together with its MouseEventArgs.
    /// </summary>
    [Parameter] public EventCallback<MouseEventArgs> OnMenu { get; set; }

    /// <summary>Moves the keyboard focus onto the button.</summary>
    public ValueTask FocusAsync() => _button.FocusAsync();

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<Tooltip>(0);
        builder.AddComponentParameter(1, "Text", Label);
        // Forwarded to the Tooltip, so each stripe can open its tooltip toward the side away from
        // the screen edge.
        builder.AddComponentParameter(2, "Placement", TooltipPlacement);
        builder.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<TooltipTarget>)((target) => (Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder content) =>
        {
            content.OpenElement(4, "button");
            content.AddAttribute(5, "type", "button");
            // Concatenating null when unselected leaves only the base class, with no selected
            // modifier.
            content.AddAttribute(6, "class", "stripe-button " + (Selected ? "stripe-button-selected" : null));
            content.AddAttribute(7, "aria-label", Label);
            content.AddAttribute(8, "aria-describedby", target.DescribedBy);
            // Always written as "true" or "false", so assistive technology treats the button as a
            // toggle.
            content.AddAttribute(9, "aria-pressed", Selected ? "true" : "false");
            content.AddAttribute(10, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick));
            // Unlike onclick, the MouseEventArgs are passed on, so the handler can use the pointer
            // position of the right click.
            content.AddAttribute(11, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, OnMenu));
            // Default prevention follows OnMenu.HasDelegate, so with no handler the browser's own
            // context menu still opens.
            content.AddEventPreventDefaultAttribute(12, "oncontextmenu", OnMenu.HasDelegate);
            content.AddElementReferenceCapture(13, (Microsoft.AspNetCore.Components.ElementReference reference) => { _button = reference; });
            content.OpenComponent<Primitives.Icons.Icon>(14);
            content.AddComponentParameter(15, "Name", Icon);
            content.AddComponentParameter(16, "Size", Primitives.Icons.IconSize.Medium);
            // The icon is tinted exactly when the button is selected.
            content.AddComponentParameter(17, "Tinted", Selected);
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
