namespace Jalronor.Sdk.Ui.Components.Feedback;

/// <summary>
/// Кинд уведомления.
/// </summary>
public enum NotificationKind
{
	/// <summary>Успешное завершение действия.</summary>
	Success,

	/// <summary>Ошибка: сбой выполнения действия.</summary>
	Error,

	/// <summary>Информационное сообщение.</summary>
	Info,

	/// <summary>Предупреждение требует внимания пользователя, но не означает сбоя.</summary>
	Warning,
}
