using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Ui.Components.Overlays;

namespace Jalronor.Sdk.Desktop.Ui.Components.Projects;

/// <summary>A project's menu asked for: which project, and where the menu opens.</summary>
public sealed record ProjectMenuRequest
{
    /// <summary>The project the menu is for.</summary>
    public required ProjectEntry Project { get; init; }

    /// <summary>Where the menu opens: at the pointer, or beside the row's more button.</summary>
    public required PopupOrigin Origin { get; init; }
}
