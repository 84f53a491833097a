/*
 * Draws a titled section of a dialog whose content can optionally be collapsed behind a clickable
 * heading. Expansion is controlled by the caller: a click raises ExpandedChanged with the flipped
 * value, and the content shows or hides only once the caller passes the new Expanded back. Ids
 * derived from one per-instance value tie the heading to the section and the toggle button to the
 * content. A cascading FieldGroup switches both the section and its content to their grouped
 * classes.
 */
using Jalronor.Sdk.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Ui.Components.Overlays;

public sealed class DialogGroup : ComponentBase
{
    /// <summary>
    /// A new GUID per instance keeps the title and content ids distinct when several groups share a
    /// page.
    /// </summary>
    private readonly string _id = $"dialog-group-{Guid.NewGuid():N}";

    [Parameter, EditorRequired]
    public required string Title { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>When true the group carries a clickable heading that collapses and expands its content.</summary>
    [Parameter] public bool Expandable { get; set; }

    /// <summary>Whether the content shows. Only meaningful when <see cref="Expandable"/> is true.</summary>
    [Parameter] public bool Expanded { get; set; }

    /// <summary>Raised with the new value when the heading is clicked, so the caller can store it.</summary>
    [Parameter] public EventCallback<bool> ExpandedChanged { get; set; }

    /// <summary>The enclosing field group, if any; the group and its content then take the grouped styles.</summary>
    [CascadingParameter]
    private Forms.FieldGroup? Fields { get; set; }

    private string TitleId => _id + "-title";
    private string ContentId => _id + "-content";

    /// <summary>Expands or collapses the content by raising the new value.</summary>
    private Task ToggleAsync() => ExpandedChanged.InvokeAsync(!Expanded);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        // Without an enclosing FieldGroup the concatenation adds nothing after the base class.
        builder.AddAttribute(1, "class", "dialog-group " + (Fields is null ? null : "dialog-group-grouped"));
        builder.AddAttribute(2, "aria-labelledby", TitleId);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "dialog-group-header");

        // Only an expandable group puts its title inside a button, so a plain group has no
        // focusable heading.
        if (Expandable)
        {
            builder.OpenElement(7, "h3");
            builder.AddAttribute(8, "class", "dialog-group-heading");
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "type", "button");
            builder.AddAttribute(12, "class", "dialog-group-toggle");
            builder.AddAttribute(13, "aria-expanded", Expanded ? "true" : "false");
            builder.AddAttribute(14, "aria-controls", ContentId);
            // The click does not change Expanded here; it only raises the inverse through
            // ToggleAsync.
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAsync));
            builder.OpenComponent<Icon>(17);
            // The chevron points down while expanded and right while collapsed, following the
            // Expanded parameter.
            builder.AddComponentParameter(18, "Name", Expanded ? "general/chevronDown" : "general/chevronRight");
            builder.CloseComponent();
            builder.AddMarkupContent(19, "\n                    ");
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "dialog-group-title");
            builder.AddAttribute(22, "id", TitleId);
            builder.AddContent(24, Title);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(25, "h3");
            builder.AddAttribute(26, "class", "dialog-group-title");
            builder.AddAttribute(27, "id", TitleId);
            builder.AddContent(29, Title);
            builder.CloseElement();
        }

        builder.AddMarkupContent(30, "<span class=\"dialog-group-line\" aria-hidden=\"true\"></span>");
        builder.CloseElement();

        // A collapsed group leaves its content out of the render tree entirely, so components
        // inside it are removed and lose their state.
        if (!Expandable || Expanded)
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "dialog-group-content " + (Fields is null ? null : "dialog-group-content-grouped"));
            // This id is the target of the toggle's aria-controls, and exists only while the
            // content is drawn.
            builder.AddAttribute(33, "id", ContentId);
            builder.AddContent(35, ChildContent);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
