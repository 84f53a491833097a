using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Desktop.Ui.Screens.MainWindow;

/// <summary>
/// One tool window a <see cref="MainWindowFrame"/> offers: what it is called, its stripe button's icon and what it shows.
/// Where it stands is the arrangement's business, not this.
/// </summary>
public sealed record MainWindowToolWindow
{
    /// <summary>The window's name in the arrangement. Required.</summary>
    public required string Name { get; init; }

    /// <summary>The title on the window's header and its stripe button. Required.</summary>
    public required string Title { get; init; }

    /// <summary>The icon of the window's stripe button. Required.</summary>
    public required string Icon { get; init; }

    /// <summary>Tabs shown in the window's header. Absent by default.</summary>
    public RenderFragment? Tabs { get; init; }

    /// <summary>The window's own buttons in its header. Absent by default.</summary>
    public RenderFragment? Actions { get; init; }

    /// <summary>The window's body. Required.</summary>
    public required RenderFragment Content { get; init; }

    /// <summary>True when the body scrolls itself, so the window does not. False by default.</summary>
    public bool ScrollsItself { get; init; }
}
