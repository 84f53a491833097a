namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>
/// Роль выпадающего окна.
/// </summary>
public enum PopupRole
{
	/// <summary>Окно содержит пункты меню (<c>role=menu</c>).</summary>
	Menu,

	/// <summary>Окно выбора значения (<c>role=listbox</c>).</summary>
	Listbox,
}
