namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>How a <see cref="Toolbar"/> is drawn.</summary>
public enum ToolbarVariant
{
	/// <summary>A window's toolbar, with its rule beneath.</summary>
	Regular,

	/// <summary>A tighter row, for a panel inside a tool window.</summary>
	Compact,

	/// <summary>A row with no chrome of its own, inside something that draws it.</summary>
	Plain,
}
