namespace Jalronor.Sdk.Ui.Theme;

/// <summary>
/// Выбор схемы оформления. <see cref="LightWithLightHeader"/> – светлое оформление со светлым заголовком.
/// </summary>
public enum ThemeAppearance
{
	/// <summary>
	/// System follows the platform colour scheme choice.
	/// </summary>
	System,
	Light,
	Dark,
	LightWithLightHeader,
}
