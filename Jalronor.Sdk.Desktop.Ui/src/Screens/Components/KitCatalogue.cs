using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Desktop.Ui.Screens.Components;

/// <summary>
/// The page a developer looks the kit over on: a title, the samples the app gives, then its own colours as swatches.
/// </summary>
public sealed class KitCatalogue : ComponentBase
{
    /// <summary>The page's title. Required.</summary>
    [Parameter, EditorRequired]
    public required string Title { get; set; }

    /// <summary>The app's own colour properties, by group.</summary>
    [Parameter]
    public IReadOnlyList<ThemeColourGroup> AppColours { get; set; } = [];

    /// <summary>The samples.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "main");
        builder.AddAttribute(1, "class", "kit-catalogue");

        builder.OpenElement(2, "h1");
        builder.AddAttribute(3, "class", "kit-catalogue-title");
        builder.AddContent(4, Title);
        builder.CloseElement();

        builder.AddContent(5, ChildContent);

        foreach (var group in AppColours)
        {
            builder.OpenElement(6, "section");
            builder.AddAttribute(7, "class", "kit-catalogue-colours");
            builder.OpenElement(8, "h3");
            builder.AddContent(9, group.Title);
            builder.CloseElement();
            builder.OpenElement(10, "ul");
            foreach (var token in group.Tokens)
            {
                builder.OpenElement(11, "li");
                builder.AddAttribute(12, "class", "kit-catalogue-colour");
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "kit-catalogue-swatch");
                // The swatch shows whatever the theme in force gives the property.
                builder.AddAttribute(15, "style", $"background: var({token})");
                builder.CloseElement();
                builder.OpenElement(16, "code");
                builder.AddContent(17, token);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
