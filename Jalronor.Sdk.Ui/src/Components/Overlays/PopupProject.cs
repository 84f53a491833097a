using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>A row of a <see cref="Popup"/> standing for a project, drawn with its coloured initials.</summary>
public sealed record PopupProject : PopupCell
{
    public required string Key { get; init; }

    public required string Label { get; init; }

    public required string Initials { get; init; }

    public ProjectColor Color { get; init; }

    /// <summary>Whether the row is the current project, drawn with a tick.</summary>
    public bool Checked { get; init; }

    public bool Favorite { get; init; }

    /// <summary>Where the project lives, drawn beneath its label.</summary>
    public string? Path { get; init; }

    public IReadOnlyList<PopupLineAction>? Actions { get; init; }
}
