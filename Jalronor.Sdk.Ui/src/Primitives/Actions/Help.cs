using Jalronor.Sdk.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Ui.Primitives.Actions;

/// <summary>The round "?" button at the start of a dialog's or alert's footer, which opens the help on what it asks.</summary>
public sealed class Help : ComponentBase
{
    /// <summary>The button's accessible name and tooltip.</summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    [Parameter]
    public EventCallback OnClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "help");
        builder.AddAttribute(3, "aria-label", Label);
        builder.AddAttribute(4, "title", Label);
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick.InvokeAsync()));
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "help-glyph");
        builder.AddAttribute(8, "aria-hidden", "true");
        builder.AddContent(9, "?");
        builder.CloseElement();
        builder.CloseElement();
    }
}
