using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Desktop.Ui.Screens.App;

/// <summary>
/// Keeps the window covered, as the splash does at start, while what the screen reopens is still coming in; the
/// screen underneath is built meanwhile and shows at once when the hold ends.
/// </summary>
public sealed class SplashHold : ComponentBase
{
    /// <summary>True while the cover stays.</summary>
    [Parameter]
    public bool Holding { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Holding)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "splash-hold");
        builder.AddAttribute(2, "aria-busy", "true");
        builder.OpenComponent<Loader>(3);
        builder.AddComponentParameter(4, "Large", true);
        builder.CloseComponent();
        builder.CloseElement();
    }
}
