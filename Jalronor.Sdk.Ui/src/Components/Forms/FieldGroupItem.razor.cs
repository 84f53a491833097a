#region

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

#endregion

namespace Jalronor.Sdk.Ui.Components.Forms;

// FieldGroupColumn is declared once, in FieldGroupColumn.cs, where Controls comes first and so is an item's default.

/// <summary>A row of a <see cref="FieldGroup" />.</summary>
public sealed class FieldGroupItem : ComponentBase
{
    /// <summary>The label and the input that the group lays out for it.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>On which set of columns this row sits.</summary>
    [Parameter]
    public FieldGroupColumn Column { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // A Controls row still gets the base class, plus a trailing space where the second class
        // is absent.
        builder.AddAttribute(1, "class",
            $"field-group-item {(Column == FieldGroupColumn.Labels ? "field-group-item-labels" : null)}");
        builder.AddContent(2, ChildContent);
        builder.CloseElement();
    }
}
