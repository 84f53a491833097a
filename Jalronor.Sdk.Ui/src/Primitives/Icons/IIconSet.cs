namespace Jalronor.Sdk.Ui.Primitives.Icons;

/// <summary>
/// Набор значков.
/// </summary>
public interface IIconSet
{
	/// <summary>Вид значка по ключу.</summary>
	IconGlyph Glyph(string key);
}
