using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>A project a <see cref="ProjectSwitcher"/> offers to switch to.</summary>
public sealed record ProjectSwitcherEntry
{
    public required string Key { get; init; }

    public required string Name { get; init; }

    public required string Initials { get; init; }

    public ProjectColor Color { get; init; }
}
