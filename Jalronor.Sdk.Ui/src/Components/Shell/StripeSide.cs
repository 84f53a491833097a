namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>
/// Боковая сторона стрипа.
/// </summary>
public enum StripeSide
{
	/// <summary>Левый стрип.</summary>
	Left,

	/// <summary>Правый стрип.</summary>
	Right,
}
