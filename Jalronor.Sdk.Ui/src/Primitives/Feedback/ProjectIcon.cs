using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Ui.Primitives.Feedback;

/// <summary>A project's square: its initials on its colour. It is drawn beside the project's name, so a reader skips it.</summary>
public sealed class ProjectIcon : ComponentBase
{
    [Parameter, EditorRequired]
    public required string Initials { get; set; }

    [Parameter]
    public ProjectColor Color { get; set; }

    [Parameter]
    public ProjectIconSize Size { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class",
            $"project-icon project-icon-{Color.ToString().ToLowerInvariant()} project-icon-{Size.ToString().ToLowerInvariant()}");
        builder.AddAttribute(2, "aria-hidden", "true");
        builder.AddContent(3, Initials);
        builder.CloseElement();
    }
}
