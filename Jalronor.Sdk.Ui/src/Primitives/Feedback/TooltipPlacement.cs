namespace Jalronor.Sdk.Ui.Primitives.Feedback;

/// <summary>
/// Положение окна подсказки относительно элемента.
/// </summary>
public enum TooltipPlacement
{
	/// <summary>
	/// Tooltip positions relative to its element.
	/// </summary>
	Below,
	BelowEnd,
	Right,
	Left,
}
