namespace Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>
/// Вариант оформления поля поиска.
/// </summary>
public enum SearchFieldVariant
{
	/// <summary>Обычное поле.</summary>
	Field,

	/// <summary>Поле на панели инструментов.</summary>
	Toolbar,
}
