namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>
/// Кинд тревоги.
/// </summary>
public enum AlertKind
{
	/// <summary>Информационное сообщение.</summary>
	Info,

	/// <summary>Ошибка: сбой выполнения действия.</summary>
	Error,

	/// <summary>Предупреждение требует внимания пользователя, но не означает сбоя.</summary>
	Warning,

	/// <summary>Вопрос подтверждения пользователю.</summary>
	Question,
}
