namespace Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>
/// Тип нативного поля ввода <c>&lt;input&gt;</c>.
/// </summary>
public enum TextFieldType
{
	/// <summary>Обыкновенная строка ввода.</summary>
	Text,

	/// <summary>Электронная почта: нативный <c>&lt;input type="email"&gt;</c>.</summary>
	Email,

	/// <summary>Пароль.</summary>
	Password,

	/// <summary>Числовой ввод.</summary>
	Number,
}
