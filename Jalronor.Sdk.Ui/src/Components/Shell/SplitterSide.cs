namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>
/// Сторона разделителя.
/// </summary>
public enum SplitterSide
{
	/// <summary>
	/// The two sides a splitter separates.
	/// </summary>
	Start,
	End,
}
