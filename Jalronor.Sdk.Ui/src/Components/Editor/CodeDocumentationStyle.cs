using System.Text.Json.Serialization;

namespace Jalronor.Sdk.Ui.Components.Editor;

/// <summary>
/// Вид документации, всплывающей в редакторе.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<CodeDocumentationStyle>))]
public enum CodeDocumentationStyle
{
	/// <summary>Справка.</summary>
	Help,

	/// <summary>Сведения о значении.</summary>
	Info,
}
