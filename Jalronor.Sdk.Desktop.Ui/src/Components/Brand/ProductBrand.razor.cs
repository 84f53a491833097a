using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Brand;

/// <summary>Product brand atom: colored project icon + name + version dot-hint — consumes <see cref="ProjectIcon" />,
/// <see cref="Hint" /> primitives (no raw markup).</summary>
public sealed class ProductBrand : ComponentBase
{
    /// <summary>The product name, drawn large at the icon's right.</summary>
    [Parameter, EditorRequired]
    public required string Name { get; set; }

    /// <summary>One or two characters standing in the icon, when there is no <see cref="Logo"/>.</summary>
    [Parameter]
    public string? Initials { get; set; }

    /// <summary>The address of the product's mark, drawn instead of the icon when supplied.</summary>
    [Parameter]
    public string? Logo { get; set; }

    /// <summary>Shown underneath as a <c>Hint</c> when supplied.</summary>
    [Parameter]
    public string? Version { get; set; }

    /// <summary>The brand color — defaults to blue.</summary>
    [Parameter]
    public ProjectColor Color { get; set; } = ProjectColor.Cobalt;

    [Inject] private IStringLocalizer<ProductBrand> Text { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "product-brand");
        if (Logo is not null)
        {
            // The name stands beside the mark, so the image itself says nothing more.
            builder.OpenElement(14, "img");
            builder.AddAttribute(15, "class", "product-brand-logo");
            builder.AddAttribute(16, "src", Logo);
            builder.AddAttribute(17, "alt", string.Empty);
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<ProjectIcon>(2);
            builder.AddComponentParameter(3, nameof(ProjectIcon.Initials), Initials ?? string.Empty);
            builder.AddComponentParameter(4, nameof(ProjectIcon.Color), Color);
            builder.AddComponentParameter(5, nameof(ProjectIcon.Size), ProjectIconSize.Large);
            builder.CloseComponent();
        }
        // Literal whitespace keeps the icon and the text block apart the same way a hand-written
        // template would.
        builder.AddMarkupContent(6, "\n    ");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "product-brand-text");
        builder.OpenElement(9, "h1");
        builder.AddAttribute(10, "class", "product-name");
        builder.AddContent(11, Name);
        builder.CloseElement();
        // A null version drops the hint entirely, while an empty string still renders a hint with
        // the formatted but empty version.
        var version = Version;
        if (version is not null)
        {
            builder.OpenComponent<Hint>(12);
            // The version is passed as a format argument, so the resource string decides where it
            // appears and may add a prefix.
            builder.AddComponentParameter(13, nameof(Hint.Text), Text["ProductBrand_Version", version].Value);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}
