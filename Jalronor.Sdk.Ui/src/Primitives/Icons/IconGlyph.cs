namespace Jalronor.Sdk.Ui.Primitives.Icons;

/// <summary>
/// One icon's markup for the active theme.
/// </summary>
public sealed record IconGlyph
{
  /// <summary>
  /// The SVG markup for the theme's default mode.
  /// </summary>
  public required string Markup { get; init; }

  /// <summary>
  /// The SVG markup for the theme's dark mode, if distinct.
  /// </summary>
  public string? DarkMarkup { get; init; }

  /// <summary>
  /// Whether the icon has no separate dark-mode markup.
  /// </summary>
  public bool Painted => DarkMarkup is null;
}
