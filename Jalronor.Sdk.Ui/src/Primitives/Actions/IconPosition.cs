namespace Jalronor.Sdk.Ui.Primitives.Actions;

/// <summary>
/// Сторона кнопки для значка.
/// </summary>
public enum IconPosition
{
	/// <summary>Перед надписью.</summary>
	Start,

	/// <summary>После надписи.</summary>
	End,
}
