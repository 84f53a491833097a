using System.Reflection;

namespace Jalronor.Sdk.Ui.Primitives.Icons;

/// <summary>
/// Describes where icon SVG markup is embedded as manifest resources.
/// </summary>
internal sealed record EmbeddedIcons
{
  /// <summary>
  /// The assembly that holds the embedded markup.
  /// </summary>
  public required Assembly Assembly { get; init; }

  /// <summary>
  /// The manifest-resource prefix preceding icon paths.
  /// </summary>
  public required string Prefix { get; init; }

  /// <summary>
  /// The default icon source for this SDK and apps built on it.
  /// </summary>
  public static readonly EmbeddedIcons OfTheKit = new()
  {
    Assembly = typeof(EmbeddedIcons).Assembly,
    Prefix = "Jalronor.Sdk.Ui.icons/"
  };
}
