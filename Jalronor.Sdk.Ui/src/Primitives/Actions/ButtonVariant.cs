namespace Jalronor.Sdk.Ui.Primitives.Actions;

/// <summary>
/// Вариант оформления кнопки.
/// </summary>
public enum ButtonVariant
{
	/// <summary>Основное действие.</summary>
	Primary,

	/// <summary>Вторичное действие.</summary>
	Secondary,

	/// <summary>Прозрачная кнопка.</summary>
	Ghost,

	/// <summary>Action that destroys what it names.</summary>
	Destructive,
}
