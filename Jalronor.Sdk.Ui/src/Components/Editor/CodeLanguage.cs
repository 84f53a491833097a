namespace Jalronor.Sdk.Ui.Components.Editor;

/// <summary>
/// Язык кода для подсветки синтаксиса. Веб-редактор подсвечивает только известные ему языки.
/// </summary>
public enum CodeLanguage
{
	/// <summary>Без языка: исходник не подсвечивается.</summary>
	PlainText,

	/// <summary>Исходник на языке <a href="https://en.wikipedia.org/wiki/JSON">JSON</a>.</summary>
	Json,

	/// <summary>Исходник на языке <a href="https://en.wikipedia.org/wiki/YAML">YAML</a>.</summary>
	Yaml,

	/// <summary>Исходник на языке <a href="https://developer.mozilla.org/en-US/docs/Web/JavaScript">JavaScript</a>.</summary>
	JavaScript,
}
