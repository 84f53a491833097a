namespace Jalronor.Sdk.Ui.Primitives.Navigation;

/// <summary>
/// Вид элемента строки состояния.
/// </summary>
public enum StatusBarItemKind
{
	/// <summary>Пометки состояния.</summary>
	Widget,

	/// <summary>Цепочка пути.</summary>
	Breadcrumb,
}
