namespace Jalronor.Sdk.Desktop.Ui.Screens.Components;

/// <summary>A named group of the theme's colour properties, shown as swatches in the catalogue.</summary>
public sealed record ThemeColourGroup
{
    /// <summary>The group's title. Required.</summary>
    public required string Title { get; init; }

    /// <summary>The CSS custom properties of the group, each with its leading "--". Required.</summary>
    public required IReadOnlyList<string> Tokens { get; init; }
}
