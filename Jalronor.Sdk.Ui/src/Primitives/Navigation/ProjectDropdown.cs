/*
 * Renders the header's project switcher: a button showing a ProjectIcon built from Initials and
 * Color, followed by the project label and a chevron-down arrow. It always announces a popup and
 * reports Expanded as "true" or "false" in aria-expanded. Opening and closing is left to the
 * OnClick handler and to whoever sets Expanded. The rendered button is captured into _button, so
 * Element can anchor a popup and FocusAsync can return focus to it.
 */
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Primitives.Navigation;

public sealed class ProjectDropdown : ComponentBase
{
    private ElementReference _button;

    [Parameter, EditorRequired] public required string Label { get; set; }
    [Parameter, EditorRequired] public required string Initials { get; set; }
    [Parameter] public string? Id { get; set; }
    [Parameter] public bool Expanded { get; set; }

    /// <summary>
    /// Falls back to ProjectColor.None when the caller sets no color, and is passed unchanged to
    /// the ProjectIcon.
    /// </summary>
    [Parameter] public ProjectColor Color { get; set; } = ProjectColor.None;

    /// <summary>React to the click; toggling what it does is left to whoever renders this.</summary>
    [Parameter] public EventCallback OnClick { get; set; }

    /// <summary>The reference a popup anchors to.</summary>
    public ElementReference? Element => _button;

    public ValueTask FocusAsync() => _button.FocusAsync();

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "id", Id);
        // Keeps the header-dropdown base class and adds header-dropdown-project, so this variant
        // shares the dropdown styling but can be styled apart.
        builder.AddAttribute(3, "class", "header-dropdown header-dropdown-project");
        builder.AddAttribute(4, "aria-haspopup", "true");
        builder.AddAttribute(5, "aria-expanded", Expanded ? "true" : "false");
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick));
        // Reassigned on every render, keeping Element and FocusAsync pointed at the current
        // button.
        builder.AddElementReferenceCapture(7, (Microsoft.AspNetCore.Components.ElementReference reference) => { _button = reference; });
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "header-dropdown-face");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "project-dropdown-icon");
        // Always rendered, unlike HeaderDropdown's optional icon, because Initials is a required
        // parameter.
        builder.OpenComponent<ProjectIcon>(12);
        builder.AddComponentParameter(13, "Initials", Initials);
        builder.AddComponentParameter(14, "Color", Color);
        builder.CloseComponent();
        builder.CloseElement();
        // Literal whitespace between the project icon and the label block.
        builder.AddMarkupContent(15, "\n        ");
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "header-dropdown-label");
        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "header-dropdown-text");
        builder.AddContent(20, Label);
        builder.CloseElement();
        builder.AddMarkupContent(21, "\n            ");
        builder.OpenElement(22, "span");
        // The arrow always carries header-glyph, since this variant has no light mode.
        builder.AddAttribute(23, "class", "header-dropdown-arrow header-glyph");
        builder.OpenComponent<Primitives.Icons.Icon>(24);
        builder.AddComponentParameter(25, "Name", "general/chevronDown");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
