namespace Jalronor.Sdk.Ui.Primitives.Icons;

/// <summary>
/// Размер значка.
/// </summary>
public enum IconSize
{
	/// <summary>
	/// Icon sizes; Fill is listed after the fixed sizes.
	/// </summary>
	Small,
	Medium,
	Large,
	Fill,
}
