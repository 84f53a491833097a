namespace Jalronor.Sdk.Ui.Primitives.Feedback;

/// <summary>
/// Цвет значка проекта; <see cref="None"/> – без цвета.
/// </summary>
public enum ProjectColor
{
	/// <summary>
	/// Named project badge colours.
	/// </summary>
	Amber,
	Rust,
	Olive,
	Grass,
	Ocean,
	Sky,
	Cobalt,
	Violet,
	Plum,
	/// <summary>
	/// Leaves the project badge uncoloured.
	/// </summary>
	None,
}
