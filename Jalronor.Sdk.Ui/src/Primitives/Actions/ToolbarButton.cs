using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Ui.Primitives.Actions;

/// <summary>
/// One action set out along a window's header.
/// </summary>
/// <remarks>
/// It carries a glyph, a text where its meaning would not read off one alone, or both side by side.
/// </remarks>
public sealed partial class ToolbarButton : ComponentBase, IHandleEvent
{
    private ElementReference _button;

    /// <summary>
    /// The glyph that faces the action, by its name. A button drawn with no glyph writes none.
    /// </summary>
    [Parameter]
    public string? Icon { get; set; }

    /// <summary>
    /// The text that names the action: written beside the glyph where <see cref="ShowsLabel"/> holds, and otherwise
    /// given as the lone glyph's accessible name and tooltip. It is required, so the action is never left unnamed.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>
    /// Whether the label is written beeside the glyph, or it stands alone where a column is narrow.
    /// </summary>
    [Parameter]
    public bool ShowsLabel { get; set; }

    /// <summary>
    /// Whether the toggle is pressed, the state a caller keeps and writes back, where an action that holds on.
    /// </summary>
    [Parameter]
    public bool? Toggled { get; set; }

    /// <summary>
    /// Whether the panel a caller raises beside the action is open. It has no default, since a caller may not track the
    /// panel at all, in which answer takes no panel and names none.
    /// </summary>
    [Parameter]
    public bool? Expanded { get; set; }

    /// <summary>
    /// Whether the action raises a widget open, and so draws the chevron that says a sheet of options waits behind the
    /// first press. A dropdown is an other action than the giver <see cref="Expanded"/> describes, so the two may stand
    /// together.
    /// </summary>
    [Parameter]
    public bool Dropdown { get; set; }

    /// <summary>
    /// A short mark laid over the button's corner, the way the settings action counts its pending values. It is drawn
    /// as its own span that names it to a reader.
    /// </summary>
    [Parameter]
    public string? Mark { get; set; }

    /// <summary>
    /// The key the action is reached from, set out in the tooltip beside the label.
    /// </summary>
    [Parameter]
    public string? Shortcut { get; set; }

    /// <summary>
    /// Where the tooltip opens against the button.
    /// </summary>
    [Parameter]
    public TooltipPlacement TooltipPlacement { get; set; }

    /// <summary>
    /// Whether the action can be taken at all. An inert button wears the native 'disabled' attribute and ignores a
    /// press.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Why the action stands inert, where a caller may hold the one intact button until it can be taken. Giving a
    /// reason shuts the button as <see cref="Disabled"/> does, and the reason is told in the tooltip.
    /// </summary>
    [Parameter]
    public string? Unavailable { get; set; }

    /// <summary>
    /// Attributes the caller writes that the component does not name, laid down behind its own, so a caller may give
    /// the button a hook for its own stylesheet.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// The act a press takes.
    /// </summary>
    [Parameter]
    public EventCallback OnClick { get; set; }

    // A reason for the action's being unavailable shuts it as Disabled does.
    private bool IsDisabled => Disabled || Unavailable is not null;

    // The tooltip is drawn where the glyph stands alone, or where there is a reason or a key to tell.
    private bool Tooltipped => !ShowsLabel || Unavailable is not null || Shortcut is not null;

    /// <summary>
    /// The arrow class is added only with a visible label, matching the chevron branch in Face;
    /// Toggled of false or null adds no class.
    /// </summary>
    private string Classes => string.Join(' ',
                                          new[]
                                          {
                                              "toolbar-button",
                                              ShowsLabel ? "toolbar-button-text" : null,
                                              ShowsLabel && HasArrow ? "toolbar-button-with-arrow" : null,
                                              Toggled == true ? "toolbar-button-toggled" : null
                                          }.OfType<string>());

    /// <summary>
    /// The element itself, so a caller can reach the button rather than the kit's wrapper around it.
    /// </summary>
    public ElementReference? Element => _button;

    /// <summary>
    /// Moves the keyboard focus onto the button. Keyboard navigation across the strip routes through here.
    /// </summary>
    public ValueTask FocusAsync() => _button.FocusAsync();

    protected override void OnParametersSet()
    {
        // Checked on every parameter set, so a caller that later clears Icon while hiding the
        // label fails at once rather than rendering an unnamed empty button.
        if (!ShowsLabel && string.IsNullOrEmpty(Icon))
        {
            throw new ArgumentException(
                                        "A button of a toolbar that writes no label draws a glyph, and '" +
                                        Label +
                                        "' was given none.",
                                        nameof(Icon));
        }
    }

    // A press runs the callback without rendering the button again, since its face comes only from the caller's
    // parameters; the caller renders again what the press changes.
    Task IHandleEvent.HandleEventAsync(EventCallbackWorkItem callback, object? arg) => callback.InvokeAsync(arg);

    // Writes "true" or "false" where the state is known and nothing at all where it is not, since
    // 'aria-pressed "false"' says what this button does not claim, that it is a toggle.
    private static string? Said(bool? state) => state switch
    {
        true => "true",
        false => "false",
        null => null
    };

    /// <summary>
    /// A second guard for presses that reach the handler while IsDisabled holds.
    /// </summary>
    private Task ClickAsync() => IsDisabled ? Task.CompletedTask : OnClick.InvokeAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Without a tooltip the same Face is rendered directly with no aria-describedby; switching
        // Tooltipped swaps the whole subtree since the sequence numbers differ.
        if (Tooltipped)
        {
            builder.OpenComponent<Tooltip>(0);
            builder.AddComponentParameter(1, nameof(Tooltip.Text), Label);
            builder.AddComponentParameter(2, nameof(Tooltip.Shortcut), Shortcut);
            builder.AddComponentParameter(3, nameof(Tooltip.Detail), Unavailable);
            builder.AddComponentParameter(4, nameof(Tooltip.Placement), TooltipPlacement);
            builder.AddAttribute(5, nameof(Tooltip.ChildContent),
                                 (RenderFragment<TooltipTarget>)(target => content =>
                                 {
                                     // The tooltip supplies the id the button points at, so the
                                     // description and the tooltip text stay linked.
                                     content.AddContent(6, Face(target.DescribedBy));
                                 }));
            builder.CloseComponent();
        }
        else
        {
            builder.AddContent(7, Face(null));
        }
    }

    private RenderFragment Face(string? describedBy) => builder =>
    {
        builder.OpenElement(8, "button");
        builder.AddMultipleAttributes(9, AdditionalAttributes);
        builder.AddAttribute(10, "type", "button");
        builder.AddAttribute(11, "class", Classes);

        // A label written as text already names the button, so writing it again would name the button twice; only a
        // lone glyph needs the name, since nothing else names it.
        builder.AddAttribute(12, "aria-label", ShowsLabel ? null : Label);

        // The inert button names the reason to a reader, which the tooltip names to a sighted one.
        builder.AddAttribute(13, "aria-description", Unavailable);
        // Null when no tooltip is drawn, so the attribute is omitted.
        builder.AddAttribute(14, "aria-describedby", describedBy);
        builder.AddAttribute(15, "aria-pressed", Said(Toggled));
        builder.AddAttribute(16, "aria-expanded", Said(Expanded));

        // The native attribute, so a shut button takes neither the focus nor a press.
        builder.AddAttribute(17, "disabled", IsDisabled);
        builder.AddAttribute(18, "onclick",
                             EventCallback.Factory.Create<MouseEventArgs>(this, ClickAsync));
        builder.AddElementReferenceCapture(20, reference => _button = reference);

        // Icon may be empty here when a label is shown; an empty name is still passed to the icon
        // component.
        if (Icon is not null)
        {
            builder.OpenComponent<Jalronor.Sdk.Ui.Primitives.Icons.Icon>(21);
            builder.AddComponentParameter(22, "Name", Icon);
            builder.CloseComponent();
        }

        if (ShowsLabel)
        {
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "toolbar-button-label");
            builder.AddContent(26, Label);
            builder.CloseElement();
        }

        // Beside a label the chevron follows it as an arrow; beside a lone glyph it is drawn as the dropdown mark.
        if (HasArrow && ShowsLabel)
        {
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "toolbar-button-arrow");
            builder.OpenComponent<Jalronor.Sdk.Ui.Primitives.Icons.Icon>(30);
            builder.AddComponentParameter(31, nameof(Jalronor.Sdk.Ui.Primitives.Icons.Icon.Name),
                                          "general/chevronDown");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (HasArrow)
        {
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "toolbar-button-dropdown");
            builder.OpenComponent<Jalronor.Sdk.Ui.Primitives.Icons.Icon>(35);
            builder.AddComponentParameter(36, nameof(Jalronor.Sdk.Ui.Primitives.Icons.Icon.Name),
                                          "dropdown");
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The mark span has no text content, so its value reaches a reader only through
        // aria-label; an empty string still draws the span.
        if (Mark is not null)
        {
            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "class", "toolbar-button-mark");
            builder.AddAttribute(39, "role", "img");
            builder.AddAttribute(40, "aria-label", Mark);
            builder.CloseElement();
        }

        builder.CloseElement();
    };
}
