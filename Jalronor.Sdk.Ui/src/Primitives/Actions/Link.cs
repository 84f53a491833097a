using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Ui.Primitives.Actions;

/// <summary>
/// The way a window carries you from its one place to another, drawn as the text that runs through a sentence rather
/// than as a button that must be pressed.
/// </summary>
/// <remarks>
/// The same markup serves two things alike, told one from the other by where the label points. It steps the app from
/// one window to the next, a table of contents, a sidebar list or a page's own jump targets, and it leads to the
/// outside, a source on the wire or a page elsewhere. Where it has an 'href' it is a tag, so a middle click, the
/// status bar and every assistive technology see a link and find what they expect there.
///
/// Reachable from the keyboard like any control on the page.
/// </remarks>
public sealed partial class Link : ComponentBase
{
    private ElementReference _element;

    /// <summary>
    /// The text the label writes, tucked between the optional glyph and the optional chevron. It is required, since a
    /// link's words each matter to the page.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>
    /// Where the label points, and the one thing that turns it into a tag rather than a button. It is rendered with no
    /// rewriting, since a link may just as well lead out, a source on the wire or a page elsewhere; it goes where it is
    /// written.
    /// </summary>
    [Parameter]
    public string? Href { get; set; }

    /// <summary>
    /// Whether the link is the window's own spot, marked to a reader as the current page.
    /// </summary>
    [Parameter]
    public bool Current { get; set; }

    /// <summary>
    /// Whether the label leads out, to a source on the wire or a page elsewhere. It opens the target in a new tab with
    /// 'noopener' and draws the external-link glyph after the label.
    /// </summary>
    [Parameter]
    public bool External { get; set; }

    /// <summary>
    /// Where the element stands among the page's own, so a stylesheet or script aims at it. It has no default, since
    /// most links answer to nothing.
    /// </summary>
    [Parameter]
    public string? Id { get; set; }

    /// <summary>
    /// Whether a sheet of menu opens beside the label, the state a caller keeps and writes back. It is a tri-state
    /// like the toolbar's, since a caller may not track it at all, and it is written to the tag the label is, which
    /// draws nothing of itself, so a caller hangs the panel its own.
    /// </summary>
    [Parameter]
    public bool? Expanded { get; set; }

    /// <summary>
    /// Whether the label carries a chevron, the glyph that says more is offered beneath it. The chevron sits beside
    /// the external glyph when both are drawn, the one reporting the step out and this one what a click offers.
    /// </summary>
    [Parameter]
    public bool Dropdown { get; set; }

    /// <summary>
    /// The glyph that goes with the label, by its name.
    /// </summary>
    [Parameter]
    public string? Icon { get; set; }

    /// <summary>
    /// Which side of the label the glyph sits on, where a glyph is drawn at all: the lead before it by default, or the
    /// tail after it, the way the button's own is placed.
    /// </summary>
    [Parameter]
    public IconPosition IconAt { get; set; }

    /// <summary>
    /// Whether the link is shut against a follow. The kit refuses the step rather than hiding it, so the page keeps
    /// its spot, and a disabled link keeps its tag without an 'href', wearing 'role="link"' since a bare tag is a link
    /// only where it holds an 'href'.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// The act the link takes where it has no 'href' to follow. It fires on a click of the label or a key that presses
    /// it.
    /// </summary>
    [Parameter]
    public EventCallback OnClick { get; set; }

    /// <summary>
    /// Attributes the caller writes that the component does not name, laid down behind the root tag.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// The tag itself, so a perch, a guide or script beside it can read where it stands.
    /// </summary>
    public ElementReference? Element => _element;

    /// <summary>
    /// Null entries are filtered by OfType, so a plain enabled link gets exactly "link" with no
    /// stray spaces.
    /// </summary>
    private string Classes => string.Join(' ',
                                          new[]
                                          {
                                              "link",
                                              Current ? "link-current" : null,
                                              Disabled ? "link-disabled" : null
                                          }.OfType<string>());

    /// <summary>
    /// Moves the keyboard focus onto the link, the way the window carries it across sections rather than leaving it on
    /// the element behind.
    /// </summary>
    public ValueTask FocusAsync() => _element.FocusAsync();

    /// <summary>
    /// The anchor branch attaches no onclick, so OnClick only ever fires from the button branch,
    /// and a disabled button press is swallowed here.
    /// </summary>
    private Task TakeAsync() => Disabled ? Task.CompletedTask : OnClick.InvokeAsync();

    // Writes "true" or "false" where the state is known and nothing at all where it is not, since
    // 'aria-expanded "false"' says a panel is known and shut when none is involved.
    private static string? Said(bool? state) => state switch
    {
        true => "true",
        false => "false",
        null => null
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Only a non-null Href makes the root an anchor; an empty string still counts, so the tag
        // then points at the page itself.
        if (Href is not null)
        {
            // Sequence numbers must stay fixed per source position for the diff to match old and
            // new frames; the anchor and button branches use disjoint ranges so switching Href
            // replaces the element rather than patching it.
            builder.OpenElement(0, "a");
            // Caller attributes come first, so the component's own id, class, href and aria values
            // written after them take precedence on a clash.
            builder.AddMultipleAttributes(1, AdditionalAttributes);
            builder.AddAttribute(2, "id", Id);
            builder.AddAttribute(3, "class", Classes);
            // A disabled link drops its href, so neither a click, a middle click nor the keyboard
            // can follow it, while the anchor keeps its place in the markup.
            builder.AddAttribute(4, "href", Disabled ? null : Href);
            // The new tab and its rel are written only for a followable external link; a disabled
            // one has no href for them to govern.
            builder.AddAttribute(5, "target", External && !Disabled ? "_blank" : null);
            builder.AddAttribute(6, "rel", External && !Disabled ? "noopener" : null);
            // The "role" only bears on a link held without "href", since a bare tag is no link to a reader without
            // one.
            builder.AddAttribute(7, "role", Disabled ? "link" : null);
            builder.AddAttribute(8, "aria-current", Current ? "page" : null);
            // HasPopup is not defined in this file; the attribute is left out entirely when it is
            // false rather than written as "false".
            builder.AddAttribute(9, "aria-haspopup", HasPopup ? "true" : null);
            builder.AddAttribute(10, "aria-expanded", Said(Expanded));
            builder.AddAttribute(11, "aria-disabled", Disabled ? "true" : null);
            // The capture is re-registered on every render, so Element and FocusAsync follow
            // whichever of the anchor or button is current.
            builder.AddElementReferenceCapture(13, reference => _element = reference);
            builder.AddContent(14, Content);
            builder.CloseElement();
        }
        else
        {
            // A button rather than the tag, since only an "href" earns a tag its keyboard and its presence. It names
            // "type" button, so one that sits inside a form does not submit it.
            builder.OpenElement(15, "button");
            builder.AddMultipleAttributes(16, AdditionalAttributes);
            builder.AddAttribute(17, "id", Id);
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "class", Classes);
            builder.AddAttribute(20, "aria-current", Current ? "page" : null);
            builder.AddAttribute(21, "aria-haspopup", HasPopup ? "true" : null);
            builder.AddAttribute(22, "aria-expanded", Said(Expanded));
            builder.AddAttribute(23, "aria-disabled", Disabled ? "true" : null);
            builder.AddAttribute(24, "onclick",
                                 EventCallback.Factory.Create<MouseEventArgs>(this, TakeAsync));
            builder.AddElementReferenceCapture(26, reference => _element = reference);
            builder.AddContent(27, Content);
            builder.CloseElement();
        }
    }

    // The label and its glyphs, the one face both the tag and the button above wear.
    private RenderFragment Content => builder =>
    {
        // Start and End are exclusive, so at most one position glyph is drawn; an Icon with any
        // other IconPosition value draws none.
        if (Icon is not null && IconAt == IconPosition.Start)
        {
            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "link-icon");
            builder.OpenComponent<Jalronor.Sdk.Ui.Primitives.Icons.Icon>(31);
            builder.AddComponentParameter(32, "Name", Icon);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The label span is always written, even for an empty Label, so the glyph spans keep their
        // place around it.
        builder.OpenElement(33, "span");
        builder.AddAttribute(34, "class", "link-label");
        builder.AddContent(36, Label);
        builder.CloseElement();

        if (Icon is not null && IconAt == IconPosition.End)
        {
            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "class", "link-icon");
            builder.OpenComponent<Jalronor.Sdk.Ui.Primitives.Icons.Icon>(40);
            builder.AddComponentParameter(41, "Name", Icon);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The external glyph reports the step out, the chevron that more is offered beneath the label.
        if (External)
        {
            builder.OpenElement(42, "span");
            builder.AddAttribute(43, "class", "link-glyph");
            builder.OpenComponent<Jalronor.Sdk.Ui.Primitives.Icons.Icon>(45);
            builder.AddComponentParameter(46, "Name", "general/externalLink");
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (Dropdown)
        {
            builder.OpenElement(47, "span");
            builder.AddAttribute(48, "class", "link-glyph");
            builder.OpenComponent<Jalronor.Sdk.Ui.Primitives.Icons.Icon>(50);
            builder.AddComponentParameter(51, "Name", "general/chevronDown");
            builder.CloseComponent();
            builder.CloseElement();
        }
    };
}
