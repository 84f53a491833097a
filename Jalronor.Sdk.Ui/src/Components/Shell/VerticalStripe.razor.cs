/*
 * Renders a labelled vertical toolbar with a top area for ChildContent and an optional bottom
 * area, and hands its root element to a RovingFocus helper. The helper is created on the first
 * render, and RoveAsync is called with the root element and "vertical" after every render.
 * DisposeAsync disposes the helper if it was ever created.
 */
using Jalronor.Sdk.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Components.Shell;

public sealed class VerticalStripe : ComponentBase, IAsyncDisposable
{
    const string Scope = "b-3tiy3z5syn";
    ElementReference _row;
    RovingFocus? _focus;

    [Parameter, EditorRequired] public required string Label { get; set; }

    [Parameter] public StripeSide Side { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }

    [Parameter] public RenderFragment? Bottom { get; set; }

    [Inject] IJSRuntime Script { get; set; } = null!;

    /// <summary>
    /// Before any render _focus is null, and disposing completes at once.
    /// </summary>
    public ValueTask DisposeAsync() => _focus?.DisposeAsync() ?? ValueTask.CompletedTask;

    /// <summary>
    /// The ??= keeps a single helper for the component's lifetime while still calling RoveAsync
    /// after each render.
    /// </summary>
    protected override Task OnAfterRenderAsync(bool firstRender)
        => (_focus ??= new RovingFocus(Script)).RoveAsync(_row, "vertical");

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // For any side other than Right the class becomes "vertical-stripe " with a trailing
        // space, since concatenating null adds nothing.
        var sideClass = Side == StripeSide.Right ? "vertical-stripe-right" : null;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "vertical-stripe " + sideClass);
        builder.AddAttribute(2, "role", "toolbar");
        builder.AddAttribute(3, "aria-orientation", "vertical");
        builder.AddAttribute(4, "aria-label", Label);
        builder.AddAttribute(5, Scope);
        builder.AddElementReferenceCapture(6, row => _row = row);

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "vertical-stripe-top");
        builder.AddAttribute(9, Scope);
        builder.AddContent(10, ChildContent);
        builder.CloseElement();

        // Without Bottom no bottom container is emitted at all.
        if (Bottom is not null)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "vertical-stripe-bottom");
            builder.AddAttribute(13, Scope);
            builder.AddContent(14, Bottom);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
