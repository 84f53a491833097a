using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Desktop.Ui.Components.Settings;

/// <summary>
/// One page of the settings window: its content, its own commit, and the change-tracking the window needs.
/// </summary>
public sealed class SettingsPage
{
    /// <summary>A stable identifier for the page. Required.</summary>
    public required string Key { get; init; }

    /// <summary>The page's name. Required.</summary>
    public required string Name { get; init; }

    /// <summary>
    /// Additional words the page answers a search for, beyond its <see cref="Name"/>. Empty by default.
    /// </summary>
    public IReadOnlyList<string> Keywords { get; init; } = [];

    /// <summary>The page's editing controls. The boolean is the current appearance's dark flag. Required.</summary>
    public required RenderFragment<bool> Content { get; init; }

    /// <summary>
    /// The page's commit: write its working values back and persist them.
    /// Required.</summary>
    public required Func<CancellationToken, Task> Apply { get; init; }

    /// <summary>True when this page's working values differ from what was last committed (or loaded).
    /// Required.</summary>
    public required Func<bool> HasChanges { get; init; }

    /// <summary>True when this page's controls are all in place. Absent by default.</summary>
    public Func<bool>? IsComplete { get; init; }
}
