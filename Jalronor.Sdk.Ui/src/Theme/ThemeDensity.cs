namespace Jalronor.Sdk.Ui.Theme;

/// <summary>
/// Плотность интерфейса.
/// </summary>
public enum ThemeDensity
{
	/// <summary>
	/// Density options for the interface layout.
	/// </summary>
	Comfortable,
	Compact,
}
