namespace Jalronor.Sdk.Ui.Primitives.Feedback;

/// <summary>
/// Статус подсказки.
/// </summary>
public enum HintStatus
{
	/// <summary>Нейтральный текст подсказки.</summary>
	None,

	/// <summary>Успешный статус: подсказка подтверждает верное действие.</summary>
	Success,

	/// <summary>Ошибочный статус: подсказка указывает на ошибку.</summary>
	Error,

	/// <summary>A warning: something the reader should know before going on.</summary>
	Warning,

	/// <summary>A fact the hint adds, neither good nor bad.</summary>
	Info,
}
