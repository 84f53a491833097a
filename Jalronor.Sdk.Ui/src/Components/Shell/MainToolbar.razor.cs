using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>
/// The main application toolbar.
/// </summary>
public sealed partial class MainToolbar
{
    /// <summary>
    /// The project color shown as a horizontal gradient across the toolbar.
    /// </summary>
    [Parameter]
    public ProjectColor? Color { get; set; }

    /// <summary>
    /// The content rendered at the start of the toolbar.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// The content rendered at the end of the toolbar.
    /// </summary>
    [Parameter]
    public RenderFragment? End { get; set; }

    /// <summary>
    /// Yields no class for a null colour or for None, so the razor markup renders no gradient span
    /// at all. Otherwise the enum name is lower-cased, so a member named Red gives
    /// "main-toolbar-gradient-red".
    /// </summary>
    private string? GradientClass => Color is { } value and not ProjectColor.None
        ? $"main-toolbar-gradient-{value.ToString().ToLowerInvariant()}"
        : null;
}
