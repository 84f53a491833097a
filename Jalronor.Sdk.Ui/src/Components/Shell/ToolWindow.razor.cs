using System.Globalization;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Ui.Components.Shell;

public sealed partial class ToolWindow : ComponentBase
{
    /// <summary>
    /// Only set while OnOptions has a delegate and the button is drawn; null otherwise.
    /// </summary>
    ToolbarButton? _options;

    [Parameter]
    public string? Id { get; set; }

    [Parameter, EditorRequired]
    public required string Title { get; set; }

    [Parameter]
    public ToolWindowPlacement Placement { get; set; }

    /// <summary>
    ///     The panel's starting width in CSS pixels. Only the owner knows how much room its
    ///     dock has, so only the owner sizes its panels.
    /// </summary>
    [Parameter]
    public int? Size { get; set; }

    /// <summary>
    ///     Whether this window is hidden.
    /// </summary>
    [Parameter]
    public bool Hidden { get; set; }

    /// <summary>
    ///     Whether this window has taken the whole side.
    /// </summary>
    [Parameter]
    public bool Maximized { get; set; }

    /// <summary>
    ///     Whether <see cref="ChildContent" /> scrolls within itself, as a tree or a list
    ///     does, instead of being scrolled with the window.
    /// </summary>
    [Parameter]
    public bool ScrollsItself { get; set; }

    /// <summary>
    ///     The tabs the window switches views with, drawn after the title.
    /// </summary>
    [Parameter]
    public RenderFragment? Tabs { get; set; }

    /// <summary>Commands acting on the thing shown, drawn with the window's own, at its right.</summary>
    [Parameter]
    public RenderFragment? Actions { get; set; }

    /// <summary>
    /// Drawn in its own strip between the header and the content, only when given.
    /// </summary>
    [Parameter]
    public RenderFragment? Toolbar { get; set; }

    /// <summary>
    ///     Opens or closes the window's options page. The owner knows whether that page is
    ///     open; the window only draws the button that asks.
    /// </summary>
    [Parameter]
    public EventCallback OnOptions { get; set; }

    /// <summary>
    ///     Hides the window.
    /// </summary>
    [Parameter]
    public EventCallback OnHide { get; set; }

    /// <summary>
    ///     Maximizes the window, or restores it. A double click on the heading is that
    ///     command, so the owner gets it as well as the button that asks.
    /// </summary>
    [Parameter]
    public EventCallback OnHeaderDoubleClick { get; set; }

    /// <summary>
    ///     Raised when Escape is pressed anywhere inside the window.
    /// </summary>
    [Parameter]
    public EventCallback OnEscape { get; set; }

    /// <summary>
    /// Wrapped in a content area whose scrolling depends on ScrollsItself.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }


    /// <summary>
    /// Null without an Id, because the options span would then carry no id to point at.
    /// </summary>
    public string? OptionsId => Id is not null ? OptionsIdOf(Id) : null;

    [Inject]
    private IStringLocalizer<ToolWindow> Text { get; set; } = null!;


    /// <summary>
    ///     The id of the element holding a window's options button, derived from the window's id.
    /// </summary>
    public static string OptionsIdOf(string id) => id + "-options";


    /// <summary>Moves keyboard focus to this window's options button, if it has one to offer.</summary>
    public ValueTask FocusOptionsAsync() => _options?.FocusAsync() ?? ValueTask.CompletedTask;


    /// <summary>
    /// Any value besides Right or Bottom, the default included, falls back to the left class.
    /// </summary>
    private string PlacementClass => Placement switch
    {
        ToolWindowPlacement.Right => "tool-window-right",
        ToolWindowPlacement.Bottom => "tool-window-bottom",
        _ => "tool-window-left"
    };

    /// <summary>
    /// Invariant culture keeps the number free of culture-specific formatting, so a size of 320
    /// yields "--tool-window-size: 320px" under any culture. Without a size, no style is written
    /// and CSS decides.
    /// </summary>
    private string? SizeStyle => Size is { } size
        ? string.Create(CultureInfo.InvariantCulture, $"--tool-window-size: {size}px")
        : null;


    /// <summary>
    /// Bound to the whole section, so Escape from any focused descendant reaches the owner. Every
    /// other key is ignored.
    /// </summary>
    private Task PressAsync(KeyboardEventArgs key) =>
        key.Key == "Escape" ? OnEscape.InvokeAsync() : Task.CompletedTask;
}
