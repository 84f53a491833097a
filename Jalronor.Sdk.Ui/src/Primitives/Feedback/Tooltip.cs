using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Ui.Primitives.Feedback;

/// <summary>
/// A bubble that says what the element it wraps does, shown while the pointer rests on the element
/// or the focus is inside it. The element is handed the bubble's id to be described by.
/// </summary>
public sealed class Tooltip : ComponentBase
{
    private static int _tooltips;

    private readonly string _id = FormattableString.Invariant($"tooltip-{Interlocked.Increment(ref _tooltips)}");
    private bool _pointed;
    private bool _focused;

    /// <summary>What the element does; nothing is shown when this and <see cref="Detail"/> are both missing.</summary>
    [Parameter]
    public string? Text { get; set; }

    /// <summary>A second line, such as why the element is unavailable.</summary>
    [Parameter]
    public string? Detail { get; set; }

    /// <summary>The keys that do the same, written after the text.</summary>
    [Parameter]
    public string? Shortcut { get; set; }

    [Parameter]
    public TooltipPlacement Placement { get; set; }

    /// <summary>The element described, given the id of the bubble.</summary>
    [Parameter, EditorRequired]
    public required RenderFragment<TooltipTarget> ChildContent { get; set; }

    private bool Says => Text is not null || Detail is not null;

    private bool Shown => Says && (_pointed || _focused);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "tooltip-target");
        builder.AddAttribute(2, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, () => _pointed = true));
        builder.AddAttribute(3, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, () => _pointed = false));
        builder.AddAttribute(4, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, () => _focused = true));
        builder.AddAttribute(5, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, () => _focused = false));
        // Escape puts the bubble away without moving the focus.
        builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, Press));
        builder.AddContent(7, ChildContent(new TooltipTarget { DescribedBy = _id }));

        if (Says)
        {
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "id", _id);
            builder.AddAttribute(10, "class", $"tooltip tooltip-{Placement.ToString().ToLowerInvariant()}");
            builder.AddAttribute(11, "role", "tooltip");
            builder.AddAttribute(12, "hidden", !Shown);

            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "tooltip-text");
            builder.AddContent(15, Text);
            builder.CloseElement();

            if (Shortcut is not null)
            {
                builder.OpenElement(16, "span");
                builder.AddAttribute(17, "class", "tooltip-shortcut");
                builder.AddContent(18, Shortcut);
                builder.CloseElement();
            }

            if (Detail is not null)
            {
                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", "tooltip-detail");
                builder.AddContent(21, Detail);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void Press(KeyboardEventArgs key)
    {
        if (key.Key == "Escape")
        {
            _pointed = false;
            _focused = false;
        }
    }
}
