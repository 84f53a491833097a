namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>
/// Местоположение окна инструмента.
/// </summary>
public enum ToolWindowPlacement
{
	/// <summary>Слева.</summary>
	Left,

	/// <summary>Справа.</summary>
	Right,

	/// <summary>Снизу.</summary>
	Bottom,
}
