namespace Jalronor.Sdk.Ui.Components.Editor;

/// <summary>
/// Важность обнаруженной проблемы.
/// </summary>
public enum CodeProblemSeverity
{
	/// <summary>Ошибка, обязательно исправляется.</summary>
	Error,

	/// <summary>Предупреждение.</summary>
	Warning,
}
