using System.Text;
using System.Globalization;

namespace Jalronor.Sdk.Ui.Components;

/// <summary>
/// Folds arbitrary text into a form an HTML element's own <c>id</c> reads as. The fold keeps ASCII letters, digits and
/// hyphens and writes every other character as an underscore followed by its code in four hexadecimal digits, so
/// distinct texts stay distinct.
/// </summary>
public static class ElementName
{
    public static string Of(string text)
    {
        // Capacity is a lower bound; each escaped character grows the output from one to five
        // characters, e.g. "a b" becomes "a_0020b".
        var builder = new StringBuilder(text.Length);
        foreach (char character in text)
        {
            if (char.IsAsciiLetterOrDigit(character) || character == '-')
            {
                builder.Append(character);
            }
            else
            {
                // Works per UTF-16 unit, so a surrogate pair becomes two escapes; an empty input
                // yields an empty id.
                builder.Append('_').Append(((int)character).ToString("X4", CultureInfo.InvariantCulture));
            }
        }

        return builder.ToString();
    }
}
