using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Screens.App;

/// <summary>
/// What the running application answers when the window is left on a <see
/// cref="NavigationManager">place</see> it has no screen for: a title, a short
/// text and a link back to the start.
/// </summary>
[Route("/not-found")]
public sealed class NotFoundScreen : ComponentBase
{
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IStringLocalizer<NotFoundScreen> Text { get; set; } = null!;

    /// <summary>
    /// A fresh id per instance, so two not-found sections on one page never share a heading id.
    /// </summary>
    private readonly string _ids = $"not-found-{Guid.NewGuid():N}";

    /// <summary>
    /// The id of the heading that names the section for assistive technology.
    /// </summary>
    private string TitleId => _ids + "-title";

    protected sealed override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "not-found");
        // Names the section by the heading below; both use TitleId, so changing one side breaks
        // the link.
        builder.AddAttribute(2, "aria-labelledby", TitleId);

        builder.OpenElement(4, "h1");
        builder.AddAttribute(5, "class", "not-found-title");
        builder.AddAttribute(6, "id", TitleId);
        builder.AddContent(8, Text["NotFoundScreen_Title"].Value);
        builder.CloseElement();

        builder.OpenElement(10, "p");
        builder.AddAttribute(11, "class", "not-found-text");
        builder.AddContent(13, Text["NotFoundScreen_Text"].Value);
        builder.CloseElement();

        builder.OpenComponent<Link>(15);
        builder.AddComponentParameter(16, "Label", Text["NotFoundScreen_Back"].Value);
        // BaseUri is the application's root, which is the way back to the start.
        builder.AddComponentParameter(17, "Href", Navigation.BaseUri);
        builder.CloseComponent();

        builder.CloseElement();
    }
}
