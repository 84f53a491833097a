namespace Jalronor.Sdk.Ui.Theme;

/// <summary>
/// The classes, on an element above what is shown, that say which theme it is.
/// </summary>
/// <remarks>
/// The theme is chosen once per place, by the place, and nothing under it asks for
/// another: a primitive dresses itself by these classes and never tests them apart
/// from one another, so a primitive is written once and can sit in a workspace that
/// is light and in one that is dark.
/// </remarks>
public static class ThemeClasses
{
    /// <summary>
    /// The classes of a theme, in the order an element gets them.
    /// </summary>
    /// <remarks>
    /// The appearance and the density are both always asked for: one that adds
    /// nothing gives no class, and what the rest give is joined with spaces.
    /// </remarks>
    public static string For(ThemeAppearance appearance, ThemeDensity density)
    {
        var classes = new[]
        {
            appearance switch
            {
                ThemeAppearance.System => [],
                ThemeAppearance.Light => ["theme-light"],
                ThemeAppearance.Dark => ["theme-dark"],
                ThemeAppearance.LightWithLightHeader =>
                    new[] { "theme-light", "theme-light-header" },
                _ => throw new ArgumentOutOfRangeException(
                    nameof(appearance),
                    appearance,
                    "The appearance is not one of the theme."),
            },
            density switch
            {
                ThemeDensity.Comfortable => [],
                ThemeDensity.Compact => ["density-compact"],
                _ => throw new ArgumentOutOfRangeException(
                    nameof(density),
                    density,
                    "The density is not one of the theme."),
            },
        };

        // Sized from exactly two parts, so the appearance part must come first and the density
        // part second.
        var flat = new string[classes[0].Length + classes[1].Length];
        var at = 0;
        foreach (var part in classes)
        {
            part.CopyTo(flat, at);
            at += part.Length;
        }

        // System with Comfortable gives an empty string; LightWithLightHeader with Compact gives
        // "theme-light theme-light-header density-compact".
        return string.Join(' ', flat);
    }
}
