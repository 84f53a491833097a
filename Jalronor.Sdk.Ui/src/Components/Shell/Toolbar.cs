/*
 * Draws one div with the toolbar role, a class picked by the variant, the label as its accessible
 * name, and the child content inside.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>A row of actions, one tab stop for a reader, named by its label.</summary>
public sealed class Toolbar : ComponentBase
{
    [Parameter]
    public string? Label { get; set; }

    [Parameter]
    public ToolbarVariant Variant { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The variant's name, lowercased, makes the second class: Compact gives "toolbar
        // toolbar-compact".
        builder.AddAttribute(1, "class", "toolbar toolbar-" + Variant.ToString().ToLowerInvariant());
        builder.AddAttribute(2, "role", "toolbar");
        builder.AddAttribute(3, "aria-label", Label);
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }
}
