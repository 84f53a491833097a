using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Ui.Primitives.Actions;

/// <summary>
/// A button with a text on it: the primary one of a dialog or alert, a secondary one beside it, a
/// ghost one, or one that destroys what it names.
/// </summary>
public sealed class Button : ComponentBase
{
    private ElementReference _button;

    [Parameter, EditorRequired]
    public required string Label { get; set; }

    [Parameter]
    public ButtonVariant Variant { get; set; } = ButtonVariant.Secondary;

    /// <summary>Whether the button takes no press.</summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>Whether the work the button started still runs: a loader is drawn and no press is taken.</summary>
    [Parameter]
    public bool Busy { get; set; }

    /// <summary>Whether the button is drawn with less room around its text, as in a toolbar.</summary>
    [Parameter]
    public bool Slim { get; set; }

    [Parameter]
    public EventCallback OnClick { get; set; }

    /// <summary>Anything a button accepts, such as <c>data-action</c>.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>Puts the focus on the button.</summary>
    public ValueTask FocusAsync() => _button.FocusAsync();

    // The variant's class is what an alert finds its main button by: ".button-primary".
    private string Classes => string.Join(' ', new[]
    {
        "button",
        "button-" + Variant.ToString().ToLowerInvariant(),
        Slim ? "button-slim" : null,
        Busy ? "button-busy" : null,
    }.OfType<string>());

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        // A button inside a form does not submit it.
        builder.AddAttribute(2, "type", "button");
        builder.AddAttribute(3, "class", Classes);
        builder.AddAttribute(4, "disabled", Disabled || Busy);
        builder.AddAttribute(5, "aria-busy", Busy ? "true" : null);
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PressAsync));
        builder.AddElementReferenceCapture(7, reference => _button = reference);

        if (Busy)
        {
            builder.OpenComponent<Loader>(8);
            builder.CloseComponent();
        }

        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "button-label");
        builder.AddContent(11, Label);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>Checked here as well as by the disabled attribute, so a press that arrives while the button is unavailable does nothing.</summary>
    private Task PressAsync() => Disabled || Busy ? Task.CompletedTask : OnClick.InvokeAsync();
}
