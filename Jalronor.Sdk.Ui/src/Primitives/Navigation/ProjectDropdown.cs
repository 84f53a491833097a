using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Primitives.Navigation;

public sealed class ProjectDropdown : ComponentBase
{
    /// <summary>
    /// Set each render by the reference capture below; it stays default until the button has
    /// rendered once.
    /// </summary>
    private ElementReference _button;

    [Parameter, EditorRequired] public required string Label { get; set; }
    /// <summary>
    /// Passed unchanged to ProjectIcon, which draws them in place of an icon name.
    /// </summary>
    [Parameter, EditorRequired] public required string Initials { get; set; }
    [Parameter] public string? Id { get; set; }
    [Parameter] public bool Expanded { get; set; }

    /// <summary>
    /// Defaults to None so a project without an assigned color still renders.
    /// </summary>
    [Parameter] public ProjectColor Color { get; set; } = ProjectColor.None;

    /// <summary>React to the click; toggling what it does is left to whoever renders this.</summary>
    [Parameter] public EventCallback OnClick { get; set; }

    /// <summary>The reference a popup anchors to.</summary>
    public ElementReference? Element => _button;

    /// <summary>
    /// Throws through the JS runtime if called before the first render has captured the button.
    /// </summary>
    public ValueTask FocusAsync() => _button.FocusAsync();

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "type", "button");
        __builder.AddAttribute(2, "id", Id);
        // Reuses the header dropdown classes so it shares their styling, with one project modifier
        // on top.
        __builder.AddAttribute(3, "class", "header-dropdown header-dropdown-project");
        __builder.AddAttribute(4, "aria-haspopup", "true");
        // Always written as "true" or "false" since the picker always owns a popup.
        __builder.AddAttribute(5, "aria-expanded", Expanded ? "true" : "false");
        __builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick));
        __builder.AddElementReferenceCapture(7, (Microsoft.AspNetCore.Components.ElementReference __value) => { _button = __value; });
        __builder.OpenElement(8, "span");
        __builder.AddAttribute(9, "class", "header-dropdown-face");
        __builder.OpenElement(10, "span");
        __builder.AddAttribute(11, "class", "project-dropdown-icon");
        __builder.OpenComponent<ProjectIcon>(12);
        __builder.AddComponentParameter(13, "Initials", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Initials));
        __builder.AddComponentParameter(14, "Color", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ProjectColor>(Color));
        __builder.CloseComponent();
        __builder.CloseElement();
        // Keeps the whitespace between the project icon and the label that inline layout would
        // otherwise lose.
        __builder.AddMarkupContent(15, "\n        ");
        __builder.OpenElement(16, "span");
        __builder.AddAttribute(17, "class", "header-dropdown-label");
        __builder.OpenElement(18, "span");
        __builder.AddAttribute(19, "class", "header-dropdown-text");
        __builder.AddContent(20, Label);
        __builder.CloseElement();
        __builder.AddMarkupContent(21, "\n            ");
        __builder.OpenElement(22, "span");
        // The arrow always carries the glyph class here; this picker has no light variant.
        __builder.AddAttribute(23, "class", "header-dropdown-arrow header-glyph");
        __builder.OpenComponent<Primitives.Icons.Icon>(24);
        __builder.AddComponentParameter(25, "Name", "general/chevronDown");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
