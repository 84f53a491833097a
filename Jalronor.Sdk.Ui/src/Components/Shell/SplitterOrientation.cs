namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>
/// Направление разделителя.
/// </summary>
public enum SplitterOrientation
{
	/// <summary>
	/// Orientations available to a splitter.
	/// </summary>
	Vertical,
	Horizontal,
}
