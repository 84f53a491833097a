namespace Jalronor.Sdk.Ui.Components.Forms;

/// <summary>
/// Колонка группы полей.
/// </summary>
public enum FieldGroupColumn
{
	/// <summary>Колонка элементов управления.</summary>
	Controls,

	/// <summary>Колонка подписей.</summary>
	Labels,
}
