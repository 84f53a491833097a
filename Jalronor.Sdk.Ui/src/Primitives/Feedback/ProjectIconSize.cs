namespace Jalronor.Sdk.Ui.Primitives.Feedback;

/// <summary>
/// Размер значка проекта.
/// </summary>
public enum ProjectIconSize
{
	/// <summary>Малый.</summary>
	Small,

	/// <summary>Большой.</summary>
	Large,
}
