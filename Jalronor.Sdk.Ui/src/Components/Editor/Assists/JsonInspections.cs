using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Ui.Components.Editor.Assists;

/// <summary>Inspections for JSON text: a syntax error and duplicate keys, each with its line and column range.</summary>
public sealed class JsonInspections(IStringLocalizer<JsonInspections> strings)
{
    /// <summary>The inspections for the text — empty when it does not start with an object or an array.</summary>
    public IReadOnlyList<CodeProblem> Of(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        // The reader would report other text as invalid, so only text that opens with an object or
        // array is inspected.
        if (text.TrimStart().FirstOrDefault() is not ('{' or '[')) return [];
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
        var places = new TextPlaces(text, bytes);
        var problems = new List<CodeProblem>();
        var reader = new System.Text.Json.Utf8JsonReader(bytes, new() { MaxDepth = 256 });
        // An array level holds null, so keys are only compared within an object, and Pop always
        // matches the Push for the same level.
        var keys = new Stack<HashSet<string>?>();
        try
        {
            while (reader.Read())
                switch (reader.TokenType)
                {
                    case System.Text.Json.JsonTokenType.StartObject: keys.Push([]); break;
                    case System.Text.Json.JsonTokenType.StartArray: keys.Push(null); break;
                    case System.Text.Json.JsonTokenType.EndObject or System.Text.Json.JsonTokenType.EndArray: keys.Pop(); break;
                    case System.Text.Json.JsonTokenType.PropertyName:
                        var (name, shown) = KeyOf(ref reader);
                        if (keys.Peek()?.Add(name) == false)
                        {
                            int at = (int)reader.TokenStartIndex;
                            // The range spans the raw name plus its two quotes; TokenStartIndex is
                            // the opening quote.
                            problems.Add(places.Problem(CodeProblemSeverity.Warning, strings["JsonInspections_DuplicateKey", shown], at, at + reader.ValueSpan.Length + 2));
                        }
                        break;
                }
        }
        catch (System.Text.Json.JsonException exception)
        {
            // The exception gives a line and byte in that line, both zero-based; ByteOf turns them
            // into an offset, clamped to the text.
            int at = places.ByteOf((int)exception.LineNumber.GetValueOrDefault(), (int)exception.BytePositionInLine.GetValueOrDefault());
            problems.Add(places.Problem(CodeProblemSeverity.Error, strings["JsonInspections_Invalid", Reason(text, places.CharacterOf(at))], at, places.NextCharacter(at)));
        }
        return problems;
    }

    /// <summary>
    /// The key and the text it is shown by. A name the reader cannot turn into a string is kept as its raw text behind a lone surrogate, so it never equals a readable key.
    /// </summary>
    private static (string Key, string Shown) KeyOf(ref System.Text.Json.Utf8JsonReader reader)
    {
        try { string key = reader.GetString()!; return (key, key); }
        catch (InvalidOperationException)
        {
            string raw = System.Text.Encoding.UTF8.GetString(reader.ValueSpan);
            return ("\uD800" + raw, raw);
        }
    }

    private string Reason(string text, int character)
    {
        int from = character;
        while (from < text.Length && char.IsWhiteSpace(text[from])) from++;
        return from >= text.Length
            ? strings["JsonInspections_Reason_End"]
            : strings["JsonInspections_Reason_Unexpected", text.Substring(from, char.IsHighSurrogate(text[from]) && from + 1 < text.Length ? 2 : 1)];
    }

    /// <summary>Which character every byte belongs to and where each line starts, so a byte offset maps to a line and column by search.</summary>
    private sealed class TextPlaces
    {
        private readonly string _text;
        private readonly int[] _characterOfByte;
        private readonly List<int> _lineStarts = [0], _lineByteStarts = [0]; // character and byte where each line begins

        public TextPlaces(string text, byte[] bytes)
        {
            _text = text;
            _characterOfByte = new int[bytes.Length + 1];
            int offset = 0;
            for (int character = 0; character < text.Length; character++)
            {
                // A surrogate pair is 4 UTF-8 bytes for two chars; any other char, a lone
                // surrogate too, is measured alone, as the encoder counts it.
                int length = char.IsHighSurrogate(text[character]) && character + 1 < text.Length && char.IsLowSurrogate(text[character + 1]) ? 4 : System.Text.Encoding.UTF8.GetByteCount(text.AsSpan(character, 1));
                for (int j = 0; j < length && offset + j < bytes.Length; j++) _characterOfByte[offset + j] = character;
                // The low half of the pair shares the bytes already mapped, so it is skipped.
                if (length == 4) character++;
                offset += length;
                if (text[character] == '\n') { _lineStarts.Add(character + 1); _lineByteStarts.Add(offset); }
            }
            // The extra slot lets an offset at the end of the text map to its length.
            _characterOfByte[bytes.Length] = text.Length;
        }

        public int CharacterOf(int offset) => _characterOfByte[offset];

        /// <summary>
        /// Byte offsets past the end fall back to the end of the text, so the maps below never
        /// index past their arrays.
        /// </summary>
        public int ByteOf(int line, int offsetInLine) => Math.Min(_lineByteStarts[Math.Clamp(line, 0, _lineByteStarts.Count - 1)] + offsetInLine, _characterOfByte.Length - 1);

        /// <summary>Where the underline ends — the byte after the character at the offset, or the offset itself at the end of the text or a line break.</summary>
        public int NextCharacter(int offset)
        {
            int character = _characterOfByte[offset];
            if (character >= _text.Length || _text[character] is '\n' or '\r') return offset;
            int next = offset + 1;
            while (next < _characterOfByte.Length - 1 && _characterOfByte[next] == character) next++;
            return next;
        }

        public CodeProblem Problem(CodeProblemSeverity severity, string message, int from, int to)
        {
            var (line, column) = Place(_characterOfByte[from]);
            var (endLine, endColumn) = Place(_characterOfByte[to]);
            return new() { Severity = severity, Message = message, Line = line, Column = column, EndLine = endLine, EndColumn = endColumn };
        }

        private (int Line, int Column) Place(int character)
        {
            int line = _lineStarts.BinarySearch(character);
            // A character between line starts belongs to the line before the insertion point; line
            // and column are one-based.
            if (line < 0) line = ~line - 1;
            return (line + 1, character - _lineStarts[line] + 1);
        }
    }
}
