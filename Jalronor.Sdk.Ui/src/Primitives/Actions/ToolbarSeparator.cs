using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Ui.Primitives.Actions;

/// <summary>
/// The quiet hairline drawn between two groups of actions along a window's header.
/// </summary>
public sealed class ToolbarSeparator : ComponentBase
{
    /// <summary>
    /// Static markup with no parameters, so it never changes after the first render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) =>
        builder.AddMarkupContent(0,
                                 """
                                 <span class="toolbar-separator" role="separator" aria-orientation="vertical"></span>
                                 """);
}
