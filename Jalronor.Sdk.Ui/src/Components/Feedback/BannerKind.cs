namespace Jalronor.Sdk.Ui.Components.Feedback;

/// <summary>
/// Кинд баннера.
/// </summary>
public enum BannerKind
{
	/// <summary>Информационный: нейтральное сообщение.</summary>
	Info,

	/// <summary>Ошибка: сбой выполнения действия.</summary>
	Error,

	/// <summary>Предупреждение требует внимания пользователя, но не означает сбоя.</summary>
	Warning,

	/// <summary>Успешное завершение.</summary>
	Success,
}
