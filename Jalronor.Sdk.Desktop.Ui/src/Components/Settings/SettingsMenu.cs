using Jalronor.Sdk.Desktop.About;
using Jalronor.Sdk.Desktop.Ui.Components.About;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Settings;

/// <summary>
/// The settings button: a small popup with two entries, one opening the settings window and one opening the
/// About dialog - anchored as a <see cref="PopupOrigin.Beside"/> element so it opens next to its own trigger.
/// </summary>
public sealed class SettingsMenu : ComponentBase
{
    private const string TheSettings = "settings";
    private const string TheAbout = "about";

    private HeaderButton? _header;
    private ToolbarButton? _toolbar;
    private bool _open;
    private bool _about;
    private bool _giveFocusBack;

    // Unique per instance, so the popup anchors beside this instance's own span.
    private readonly string _id = $"settings-menu-{Guid.NewGuid():N}";

    /// <summary>True to be embedded in the page header, false (the default) to be placed on a toolbar.</summary>
    [Parameter]
    public bool InHeader { get; set; }

    /// <summary>The accent of the About dialog's mark. Defaults to the neutral shade.</summary>
    [Parameter]
    public ProjectColor Color { get; set; } = ProjectColor.None;

    /// <summary>The product's name, as the About dialog presents it. Required.</summary>
    [Parameter, EditorRequired]
    public required string Product { get; set; }

    /// <summary>The mark on the About dialog, when it has no <see cref="Logo"/>.</summary>
    [Parameter]
    public string? Initials { get; set; }

    /// <summary>The address of the image the About dialog draws as the mark. Absent by default.</summary>
    [Parameter]
    public string? Logo { get; set; }

    /// <summary>The product's version, as the About dialog reports it. Absent by default.</summary>
    [Parameter]
    public string? Version { get; set; }

    /// <summary>The named facts the About dialog presents. Empty by default.</summary>
    [Parameter]
    public IReadOnlyList<AboutFact> Facts { get; set; } = [];

    /// <summary>The notices about the third-party code the product is built from. Empty by default.</summary>
    [Parameter]
    public IReadOnlyList<ThirdPartyNotice> Notices { get; set; } = [];

    [Inject]
    private SettingsOpening Settings { get; set; } = null!;

    [Inject]
    private IStringLocalizer<SettingsMenu> Text { get; set; } = null!;

    private IReadOnlyList<PopupCell> Cells => [
        new PopupLine
        {
            Key = TheSettings,
            Label = Text["SettingsMenu_Settings"],
            Shortcut = new() { Key = ",", Command = true },
        },
        new PopupLine { Key = TheAbout, Label = Text["SettingsMenu_About", Product] },
    ];

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus goes back to the button once the popup or the About dialog has been closed. Reset before
        // awaiting: FocusAsync's own render must not trigger another.
        if (!_giveFocusBack) return;
        // Cleared before the focus call is awaited: focusing can itself cause a render, and a flag
        // still set then would refocus again.
        _giveFocusBack = false;

        // Only one of the two references is ever captured, matching the branch InHeader chose; if
        // neither has been captured yet, nothing is focused.
        if (_header is not null) await _header.FocusAsync();
        else if (_toolbar is not null) await _toolbar.FocusAsync();
    }

    /// <summary>
    /// A second click on the trigger while the popup is open closes it the same way the popup's own
    /// dismissal does, so focus returns to the button.
    /// </summary>
    private void Toggle()
    {
        if (_open)
        {
            Dismiss();
            return;
        }

        _open = true;
    }

    /// <summary>
    /// Choosing an entry closes the popup without asking for focus back: the settings window or the
    /// About dialog takes over, and the About dialog returns focus when it closes.
    /// </summary>
    private void Choose(string key)
    {
        _open = false;

        if (key == TheSettings)
        {
            Settings.Open();
            return;
        }

        // Any key other than the two known entries just closes the popup.
        if (key == TheAbout) _about = true;
    }

    private void CloseAbout()
    {
        _about = false;
        _giveFocusBack = true;
    }

    private void Dismiss()
    {
        // Guards against a close arriving after the popup is already gone, which would otherwise
        // pull focus back to the button for no reason.
        if (!_open) return;

        _open = false;
        _giveFocusBack = true;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-menu");
        // The bare attribute carries the scoped-style marker, so the component's isolated styles
        // apply to this element and its anchor span.
        builder.AddAttribute(2, "b-e38b0vg2jd");

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "id", _id);
        builder.AddAttribute(5, "class", "settings-menu-anchor");
        builder.AddAttribute(6, "b-e38b0vg2jd");

        // The header variant reports its expanded state to assistive technology; the toolbar
        // variant takes no such parameter.
        if (InHeader)
        {
            builder.OpenComponent<HeaderButton>(7);
            builder.AddComponentParameter(8, "Icon", "general/settings@20x20");
            builder.AddComponentParameter(9, "Label", (string)Text["SettingsMenu_Label"]);
            builder.AddComponentParameter(10, "Expanded", _open);
            builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create(this, Toggle));
            builder.AddComponentReferenceCapture(12, value => _header = (HeaderButton)value);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<ToolbarButton>(13);
            builder.AddComponentParameter(14, "Icon", "general/settings");
            builder.AddComponentParameter(15, "Label", (string)Text["SettingsMenu_Label"]);
            builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create(this, Toggle));
            builder.AddComponentReferenceCapture(17, value => _toolbar = (ToolbarButton)value);
            builder.CloseComponent();
        }

        builder.CloseElement();

        // The popup sits outside the anchor span but inside the wrapper, and is positioned beside
        // the span by its unique id.
        if (_open)
        {
            builder.OpenComponent<Popup>(18);
            builder.AddComponentParameter(19, "Cells", Cells);
            builder.AddComponentParameter(20, "Label", (string)Text["SettingsMenu_Label"]);
            builder.AddComponentParameter(21, "Origin", PopupOrigin.Beside(_id));
            builder.AddComponentParameter(22, "OnChoose", EventCallback.Factory.Create<string>(this, Choose));
            builder.AddComponentParameter(23, "OnClose", EventCallback.Factory.Create(this, Dismiss));
            builder.CloseComponent();
        }

        builder.CloseElement();

        // The About dialog is rendered outside the wrapper, so it is not laid out inside the
        // menu's own box.
        if (_about)
        {
            builder.OpenComponent<AboutDialog>(24);
            builder.AddComponentParameter(25, "Name", Product);
            builder.AddComponentParameter(26, "Initials", Initials);
            builder.AddComponentParameter(32, "Logo", Logo);
            builder.AddComponentParameter(27, "Color", Color);
            builder.AddComponentParameter(28, "Version", Version);
            builder.AddComponentParameter(29, "Facts", Facts);
            builder.AddComponentParameter(30, "Notices", Notices);
            builder.AddComponentParameter(31, "OnClose", EventCallback.Factory.Create(this, CloseAbout));
            builder.CloseComponent();
        }
    }
}
