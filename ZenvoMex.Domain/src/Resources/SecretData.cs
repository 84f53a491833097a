namespace ZenvoMex.Domain.Resources;

using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>What reading and writing a <c>Secret</c>'s <c>data</c> entries needs.</summary>
public static partial class SecretData
{
    /// <summary>Strict UTF-8, which is what distinguishes "the value is text" from "we can make it text".</summary>
    /// <remarks><see cref="Encoding.UTF8"/> silently substitutes <c>U+FFFD</c> for an invalid byte, which would turn bytes that are not text into text;
    /// the <see cref="SecretValue.IsBinary"/> flag exists to refuse exactly that.</remarks>
    private static readonly UTF8Encoding Strict = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

    /// <summary>Decodes one <c>base64</c> value, calling it binary whenever showing it normally would be wrong.</summary>
    /// <remarks>It is text when it decodes as strict UTF-8 and none of its characters is a control character other than a tab or a line feed,
    /// a line or paragraph separator, or a byte order mark.
    /// Otherwise the stored value is returned unchanged with <see cref="SecretValue.IsBinary"/> set.</remarks>
    public static SecretValue Decode(string encoded)
    {
        ArgumentNullException.ThrowIfNull(encoded);

        // Every failure returns the stored string unchanged and flagged binary, so the value is
        // neither lost nor altered.
        var verbatim = new SecretValue { Text = encoded, IsBinary = true };

        byte[] bytes;
        string text;
        try
        {
            bytes = Convert.FromBase64String(encoded);
            // A value that is valid base64 but not UTF-8 fails here rather than in the base64
            // step.
            text = Strict.GetString(bytes);
        }
        catch (FormatException)
        {
            return verbatim;
        }
        catch (ArgumentException)
        {
            // Invalid UTF-8 makes the strict decoder throw rather than substitute.
            return verbatim;
        }

        // A carriage return counts as a control character, so text with CRLF line breaks is
        // returned as binary.
        if (text.Any(IsControl))
        {
            return verbatim;
        }

        return new SecretValue { Text = text, IsBinary = false };
    }

    /// <summary><c>text</c> as the <c>base64</c> the API server stores it in.</summary>
    public static string Encode(string text)
    {
        ArgumentNullException.ThrowIfNull(text);

        // The strict encoder throws on an unpaired surrogate instead of writing a replacement
        // character.
        return Convert.ToBase64String(Strict.GetBytes(text));
    }

    /// <summary>The YAML node that loads back as <paramref name="text"/>.</summary>
    /// <remarks><para>A multi-line value becomes a literal block scalar (<c>|</c>), because that is the form YAML keeps the line breaks and the leading spaces of.</para>
    /// <para>A single-line value is written as itself, unquoted, whenever doing so still reads back as the same string; otherwise it is written as a double-quoted scalar.
    /// A value is quoted when it does not start with a letter, digit or one of <c>_ . / = +</c>, holds other characters, ends in a space or <c>:</c>,
    /// contains <c>: </c> or <c> #</c>, or would read as a null, a boolean, an integer or a float.</para>
    /// <para>The value is not <see cref="string.Trim"/>med.</para></remarks>
    /// <param name="text">The decoded value.</param>
    /// <param name="indentation">The indentation of the key the value belongs to; a block scalar's lines are indented two spaces further.</param>
    /// <param name="inFlow"><see langword="true"/> when <paramref name="text"/> is written into a flow position such as <c>{ name: X, plugin: Y }</c>, where the value is always quoted.</param>
    public static string Written(string text, int indentation, bool inFlow = false)
    {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentOutOfRangeException.ThrowIfNegative(indentation);

        if (inFlow)
        {
            return Quoted(text);
        }

        // Any line feed, even one only at the end, takes the block form. A single line holding a
        // carriage return is quoted instead.
        if (text.Contains('\n', StringComparison.Ordinal))
        {
            return Block(text, indentation + 2);
        }

        return ReadsAsItself(text) ? text : Quoted(text);
    }

    /// <returns>Whether <paramref name="character"/> makes a decoded value count as binary: a control character other than a tab or a line feed,
    /// a line or paragraph separator, or the byte order mark.</returns>
    private static bool IsControl(char character) => character is not ('\t' or '\n') && (char.IsControl(character) || character is '\u2028' or '\u2029' or '\uFEFF');

    /// <summary>The block-scalar form, with its own chomping indicator so the trailing newlines are kept exactly.</summary>
    private static string Block(string text, int indentation)
    {
        // For example, "a\nb\n\n" gives content "a\nb" and trailing 2. That produces "|+", two
        // indented lines and one extra empty line.
        var content = text.TrimEnd('\n');
        var trailing = text.Length - content.Length;

        var chomping = trailing switch { 0 => "-", 1 => string.Empty, _ => "+" };   // No newline strips; one newline is the default clip; more are the `+` keep-all case.
        var lines = content.Split('\n');
        // Empty lines are skipped because they do not set a block's indentation.
        var first = lines.FirstOrDefault(line => line.Length > 0);
        var explicitIndent = first is not null && first.StartsWith(' ') ? "2" : string.Empty;   // Without this an indented value's own leading spaces would be read as the block's indentation.

        // The indicator "2" in the header matches the two spaces Written adds beyond the key's
        // indentation.
        var indent = new string(' ', indentation);
        var block = new StringBuilder("|").Append(explicitIndent).Append(chomping).Append('\n');
        foreach (var line in lines)
        {
            // Empty lines are written without indentation so no line ends in spaces. Inside a
            // block they still read back as empty lines.
            block.Append(line.Length == 0 ? string.Empty : indent + line).Append('\n');
        }
        // The count starts at 1 because the last content line's own line feed is the first
        // trailing one.
        for (var extra = 1; extra < trailing; extra++)
        {
            block.Append('\n');
        }

        return block.ToString();
    }

    private static string Quoted(string text)
    {
        var quoted = new StringBuilder("\"");
        foreach (var character in text)
        {
            quoted.Append(character switch
            {
                '\\' => @"\\",
                '"' => "\\\"",
                '\n' => @"\n",
                '\t' => @"\t",
                _ when char.IsControl(character) || character is '\u2028' or '\u2029' or '\uFEFF' => string.Create(CultureInfo.InvariantCulture, $@"\u{(int)character:x4}"),
                _ => character.ToString(),
            });
        }

        return quoted.Append('"').ToString();
    }

    /// <summary>Whether <paramref name="text"/> is safe to write bare.</summary>
    /// <remarks>This errs the safe way: a value it refuses is quoted, which always reads back.</remarks>
    private static bool ReadsAsItself(string text)
    {
        // An empty plain scalar reads as null, so it is quoted. Plain refuses a leading -, :, #,
        // space or quote, which would start other YAML syntax. Integer catches the sexagesimal
        // form: 1:30 reads as 90 under YAML 1.1.
        return text.Length > 0
            && Plain().IsMatch(text)
            && !text.EndsWith(' ')
            && !text.EndsWith(':')
            && !text.Contains(": ", StringComparison.Ordinal)
            && !text.Contains(" #", StringComparison.Ordinal)
            && !NullOrBoolean().IsMatch(text)
            && !Integer().IsMatch(text)
            && !Float().IsMatch(text);
    }

    /// <summary>The characters a bare value may begin with and contain.</summary>
    [GeneratedRegex(@"^[\p{L}\p{N}_./=+][\p{L}\p{N}_./=+@:\-# ]*$")]
    private static partial Regex Plain();

    /// <summary>The words YAML 1.1 and 1.2 read as a null or a boolean.</summary>
    [GeneratedRegex(@"^(~|null|Null|NULL|y|Y|yes|Yes|YES|n|N|no|No|NO|true|True|TRUE|false|False|FALSE|on|On|ON|off|Off|OFF)$")]
    private static partial Regex NullOrBoolean();

    /// <remarks>Across <c>0b</c>, <c>0o</c> and <c>0x</c> and the sexagesimal form.</remarks>
    [GeneratedRegex(@"^[-+]?(0b[01_]+|0o[0-7_]+|0x[0-9a-fA-F_]+|[0-9][0-9_]*(:[0-5]?[0-9])*)$")]
    private static partial Regex Integer();

    /// <remarks>Across the decimal and exponent forms, infinity and not-a-number, because <c>1e6</c> reads as a number and not as text.</remarks>
    [GeneratedRegex(@"^([-+]?([0-9][0-9_]*)?\.[0-9_]*([eE][-+]?[0-9]+)?|[-+]?[0-9][0-9_]*[eE][-+]?[0-9]+|[-+]?\.(inf|Inf|INF)|\.(nan|NaN|NAN))$")]
    private static partial Regex Float();
}
