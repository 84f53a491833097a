using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZenvoMex.Domain.Resources
{
    /// <summary>
    /// The structure of a manifest as it is written: its lines, and for each one how deep the
    /// keys on it go, before its code is tried as YAML at all.
    /// </summary>
    public sealed partial class ManifestOutline
    {
        /// <summary>A sequence's element, wherever in the sequence it sits (<c>[]</c>).</summary>
        private const string Items = "[]";

        private ManifestOutline(IReadOnlyList<Line> lines)
        {
            _lines = lines;
        }

        private readonly IReadOnlyList<Line> _lines;

        /// <summary>The outline of a text: every line of it, in document order.</summary>
        public static ManifestOutline Of(string yaml)
        {
            ArgumentNullException.ThrowIfNull(yaml);
            List<Line> outline = [];
            // Splitting on '\n' and trimming '\r' reads LF and CRLF text alike. A trailing newline
            // yields one more empty line, so a cursor placed after it is still in range.
            outline.AddRange(yaml.Split('\n').Select(text => Line.Of(text.TrimEnd('\r'))));
            return new ManifestOutline(outline);
        }

        /// <summary>
        /// The type of the resource a line's document is, by the <c>apiVersion</c> and <c>kind</c>
        /// written at its top level, or <c>null</c> when either has not been written yet.
        /// </summary>
        public ManifestTypeName TypeAt(int line)
        {
            if (line < 1 || line > _lines.Count)
            {
                return null;
            }

            // Back to where the document the line is in begins.
            int first = line - 1;
            // A marker stops the walk only when it is above the line, so a cursor on a "---" line
            // reads the document that marker closes.
            while (first > 0 && !_lines[first - 1].Separates)
            {
                first--;
            }

            string apiVersion = null;
            string kind = null;
            // When the document begins at the top of the text, its first line may itself be a
            // marker, which holds no keys.
            for (int index = _lines[first].Separates ? first + 1 : first;
                 index < _lines.Count && !_lines[index].Separates;
                 index++)
            {
                Line candidate = _lines[index];
                if (candidate == null || candidate.KeyColumn != 0)
                {
                    continue;
                }

                if (candidate.Dashes is not { Count: 0 })
                {
                    continue;
                }

                string key = candidate.Key;
                string value = candidate.Value;
                if (key == null || value == null)
                {
                    continue;
                }

                if (key == "apiVersion")
                {
                    // Only the first apiVersion and the first kind of a document count. A later
                    // duplicate is ignored.
                    apiVersion ??= Unquoted(value);
                }
                else if (key == "kind")
                {
                    kind ??= Unquoted(value);
                }
            }

            if (apiVersion is not { Length: > 0 } || kind is not { Length: > 0 })
            {
                return null;
            }

            return new ManifestTypeName
            {
                ApiVersion = apiVersion,
                Kind = kind,
            };
        }

        /// <summary>
        /// The value of a scalar: with a comment not part of it, and with its quotes taken off.
        /// </summary>
        private static string Unquoted(string value)
        {
            // "Pod # note" becomes Pod, and "'apps/v1'" becomes apps/v1. A lone quote character is
            // returned as it is.
            string text = Comment().Replace(value, string.Empty).Trim();
            if (text.Length < 2 || text[0] is not ('"' or '\'') || text[^1] != text[0])
            {
                return text;
            }

            return text[1..^1];
        }

        /// <summary>
        /// What the simplified schema of a manifest says about the name the cursor is on, or
        /// <c>null</c> when it is on nothing of a manifest, or the manifest is not one of a known
        /// kind. The manifest is read back from its own text first, so an attribute is hovered
        /// on the same way wherever it falls.
        /// </summary>
        public ManifestFieldHelp Describe(ManifestPosition position, ManifestSchema schema)
        {
            ArgumentNullException.ThrowIfNull(position);
            ArgumentNullException.ThrowIfNull(schema);

            if (position.Line < 1 || position.Line > _lines.Count)
            {
                return null;
            }

            int index = position.Line - 1;
            Line line = _lines[index];
            int column = position.Column - 1;

            string key = line.Key;
            // Only a cursor within the key's own characters, its quotes included, gets help. One
            // on the colon or on the value gets null. The column here is 0-based, while the
            // position is 1-based.
            if (key is null || column < line.KeyColumn || column >= line.KeyColumn + line.KeyLength)
            {
                return null;
            }

            List<string> path = PathTo(index, line.KeyColumn, line.Dashes);
            // The field is found through the mapping that holds it, which is also where its
            // required keys are listed. Under a mapping with arbitrary keys, any name resolves to
            // that mapping's Values schema.
            if (path is null || Walk(schema, path) is not { } container ||
                Step(container, key) is not { } field)
            {
                return null;
            }

            return new ManifestFieldHelp
            {
                Path = PathOf([.. path, key]),
                Type = TypeOf(field),
                Required = container.Required.Contains(key, StringComparer.Ordinal),
                Description = field.Description,
            };
        }

        /// <summary>
        /// What could be placed where the cursor is, as the simplified schema describes it, or
        /// <c>null</c> when it could be nothing: in a comment, between a key and the line under
        /// it, or on a manifest whose kind it does not know. The manifest is read back from its
        /// own text at that point, rather than trusted to have been parsed at all, so a name is
        /// offered on exactly the lines one is.
        /// </summary>
        public ManifestSuggestions Suggest(ManifestPosition position, ManifestSchema schema)
        {
            ArgumentNullException.ThrowIfNull(position);
            ArgumentNullException.ThrowIfNull(schema);

            if (position.Line < 1 || position.Line > _lines.Count)
            {
                return null;
            }

            int index = position.Line - 1;
            string line = _lines[index].Text;
            // A column past the end reads the whole line. A column at or before the start reads
            // nothing, which NameTyped matches with an empty word, so the top-level names are
            // offered.
            string before = line[..Math.Clamp(position.Column - 1, 0, line.Length)];

            // A name being typed is tried first.
            Match key = NameTyped().Match(before);
            if (key.Success)
            {
                return Fields(index, key, schema);
            }

            // And a value being typed is offered every scalar allowed at it, for a field whose
            // values are a fixed set.
            Match value = ValueTyped().Match(before);
            // A cursor right after a colon with no space, or inside a quoted value, matches
            // neither pattern and gets null.
            return value.Success ? Values(index, value, schema) : null;
        }

        /// <summary>The names the simplified schema says may follow what has been typed.</summary>
        private ManifestSuggestions Fields(int index, Match typed, ManifestSchema schema)
        {
            // The match covers all the text before the cursor, so the dashes used are only those
            // written before the cursor on this line.
            Line line = Line.Of(typed.Value);
            int column = typed.Groups["word"].Index;
            List<string> path = PathTo(index, column, line.Dashes);
            if (path is null || Walk(schema, path) is not { } container ||
                container.Properties is not { Count: > 0 } properties)
            {
                return null;
            }

            // A name typed after a dash begins a new element's mapping, so nothing above the line
            // can already be in it and only lines below are checked.
            HashSet<string> written = Written(index, column, line.Dashes.Count > 0);

            return new ManifestSuggestions
            {
                // Replaced from where the name being typed begins.
                From = new ManifestPosition
                {
                    Line = index + 1,
                    Column = column + 1,
                },
                Items = [.. properties
                    .Where(field => !written.Contains(field.Key))
                    .Select(field => new ManifestSuggestion
                    {
                        Text = field.Key,
                        Type = TypeOf(field.Value),
                        Insert = Inserted(field.Key, TypeOf(field.Value), column),
                    })],
            };
        }

        /// <summary>The values the simplified schema says may follow what has been typed.</summary>
        private ManifestSuggestions Values(int index, Match typed, ManifestSchema schema)
        {
            Line line = Line.Of(typed.Value);
            if (line.Key is null ||
                PathTo(index, line.KeyColumn, line.Dashes) is not { } owner ||
                Walk(schema, [.. owner, line.Key]) is not { Allowed.Count: > 0 } field)
            {
                return null;
            }

            return new ManifestSuggestions
            {
                // Replaced from where the value being typed begins.
                From = new ManifestPosition
                {
                    Line = index + 1,
                    Column = typed.Groups["value"].Index + 1,
                },
                Items = [.. field.Allowed.Select(value =>
                    new ManifestSuggestion
                    {
                        Text = value,
                        Insert = value,
                        IsValue = true,
                    })],
            };
        }

        /// <summary>
        /// Where a line is, as a path of keys from the top of its document: every key above it
        /// whose mapping or sequence it sits in. <c>null</c> when a line above that it would hang
        /// under has a value of its own, or when a dash has no line above to hang under.
        /// </summary>
        private List<string> PathTo(
            int index,
            int column,
            IReadOnlyList<int> dashes)
        {
            List<string> path = [];
            // The path is gathered innermost first and reversed once the top is reached. For a
            // cursor on image in "spec:", "  containers:", "    - name: x", "      image", the
            // climb reaches the dashed line, then adds [], containers and spec, giving [spec,
            // containers, []].
            while (true)
            {
                int? owner;
                if (dashes.Count > 0)
                {
                    // Each dash two columns after the one before it is a sequence nested in that
                    // one's element.
                    int group = dashes.Count - 1;
                    path.Add(Items);
                    // Runs of dashes exactly two columns apart, as in "  - - x" with dashes at 2
                    // and 4, add one [] each. The owner is then looked for above the outermost
                    // dash of the run, here the one at 2.
                    while (group > 0 && dashes[group - 1] + 2 == dashes[group])
                    {
                        group--;
                        path.Add(Items);
                    }

                    owner = OwnerOfItems(index, dashes[group]);
                    if (owner is null)
                    {
                        return null;
                    }
                }
                else
                {
                    (owner, int? at) = OwnerOfKeys(index, column);
                    // A line at the same column with a dash is this mapping's first entry, a
                    // sibling rather than a parent, so its key is not added. The climb carries on
                    // from that line through its dashes.
                    if (at is { } above)
                    {
                        index = above;
                        dashes = _lines[above].Dashes;
                        continue;
                    }

                    if (owner is null)
                    {
                        path.Reverse();
                        return path;
                    }
                }

                // -1 from either search means the nearest shallower line has a scalar value, so
                // the position has no place in the schema.
                if (owner is { } ownerLine && ownerLine == -1)
                {
                    // The line above has a value of its own: nothing can hang under it.
                    return null;
                }

                // The owner's dashes are taken along, so an owner written as "- spec:" is climbed
                // through its sequence next.
                Line opened = _lines[owner.Value];
                path.Add(opened.Key);
                index = owner.Value;
                column = opened.KeyColumn;
                dashes = opened.Dashes;
            }
        }

        /// <summary>
        /// The line above whose key the mapping at <paramref name="column"/> hangs under, or
        /// <c>-1</c> when that line has a value of its own; or, as <c>Above</c>, the dashed line
        /// that begins the element the mapping is in. Both parts <c>null</c> when the mapping is
        /// at the top of its document.
        /// </summary>
        private (int? Owner, int? Above) OwnerOfKeys(int index, int column)
        {
            for (int above = index - 1; above >= 0; above--)
            {
                Line line = _lines[above];
                if (line.Separates)
                {
                    return (null, null);
                }

                if (line.IsBlank || line.KeyColumn > column)
                {
                    continue;
                }

                if (line.KeyColumn == column)
                {
                    if (line.Dashes.Count > 0)
                    {
                        // The element the mapping is in begins here.
                        return (null, above);
                    }

                    continue;
                }

                return (line.Opens ? above : -1, null);
            }

            return (null, null);
        }

        /// <summary>
        /// The line whose key the sequence with a dash at <paramref name="dash"/> hangs under, or
        /// <c>-1</c> when that line has a value of its own; <c>null</c> when there is none in the
        /// document.
        /// </summary>
        private int? OwnerOfItems(int index, int dash)
        {
            for (int above = index - 1; above >= 0; above--)
            {
                Line line = _lines[above];
                if (line.Separates)
                {
                    return null;
                }

                // Lines with a dash at the same column are earlier elements of the same sequence,
                // and deeper lines are their contents. A key at the dash's own column still owns
                // it, so "ports:" followed by "- 80" at the same indent is found.
                if (line.IsBlank || line.Dashes.Contains(dash) || line.KeyColumn > dash)
                {
                    continue;
                }

                return line.Opens ? above : -1;
            }

            return null;
        }

        /// <summary>
        /// The keys already written into the mapping at <paramref name="column"/> around a line,
        /// not counting those of mappings nested in it.
        /// </summary>
        private HashSet<string> Written(int index, int column, bool startsHere)
        {
            HashSet<string> written = new(StringComparer.Ordinal);

            // The cursor's own line is skipped in both directions, so a key being typed over is
            // still offered.
            for (int above = index - 1; above >= 0 && !startsHere; above--)
            {
                Line line = _lines[above];
                if (line.Separates || (!line.IsBlank && line.KeyColumn < column))
                {
                    break;
                }

                if (line.IsBlank || line.KeyColumn > column)
                {
                    continue;
                }

                if (line.Key is not null)
                {
                    written.Add(line.Key);
                }

                // A key at the same column behind a dash is the element's first entry. It counts,
                // and nothing above it belongs to this mapping.
                if (line.Dashes.Count > 0)
                {
                    // The element the mapping is in begins here.
                    break;
                }
            }

            for (int below = index + 1; below < _lines.Count; below++)
            {
                Line line = _lines[below];
                // A dash at the same column below begins the next element, whose keys belong to
                // another mapping.
                if (line.Separates || (!line.IsBlank && line.KeyColumn < column) ||
                    (line.KeyColumn == column && line.Dashes.Count > 0))
                {
                    break;
                }

                if (!line.IsBlank && line.KeyColumn == column && line.Key is not null)
                {
                    written.Add(line.Key);
                }
            }

            return written;
        }

        /// <summary>What a path of keys leads to in a tree, or <c>null</c> when it leads nowhere.</summary>
        private static ManifestSchema Walk(ManifestSchema schema, IEnumerable<string> path)
        {
            ManifestSchema node = schema;
            foreach (string step in path)
            {
                if (node is null)
                {
                    return null;
                }

                node = Step(node, step);
            }

            return node;
        }

        /// <summary>
        /// A step is a key a mapping knows, or <see cref="Items"/> standing for a sequence's
        /// element. A key is looked up in the mapping's own <c>properties</c> first, and
        /// otherwise taken as one of its arbitrary keys.
        /// </summary>
        private static ManifestSchema Step(ManifestSchema schema, string step)
        {
            // Items or Values may be null for a schema that has none, and the walk or the caller
            // then gives null.
            return step == Items
                ? schema.Items
                : schema.Properties.TryGetValue(step, out ManifestSchema field) ? field : schema.Values;
        }

        /// <summary>The kind of a slot, whether the schema names it or says it by what it holds.</summary>
        private static ManifestValueType? TypeOf(ManifestSchema schema) => schema.Type ??
            (schema.Properties.Count > 0 ? ManifestValueType.Object : null);

        /// <summary>
        /// What is put where a completion stands: a key that opens a mapping goes on to the line
        /// below, two columns deeper than the key, a key that opens a sequence there with its dash
        /// as well, and any other key is followed by its value on the same line.
        /// </summary>
        private static string Inserted(string name, ManifestValueType? type, int column)
        {
            // For a key at column 2 this gives four spaces: "spec:\n    " for an object, "ports:\n
            // - " for an array, and "name: " when the type is unknown.
            string spaces = new(' ', column + 2);
            return type switch
            {
                ManifestValueType.Object => $"{name}:\n{spaces}",
                ManifestValueType.Array => $"{name}:\n{spaces}- ",
                _ => $"{name}: ",
            };
        }

        /// <summary>
        /// What a path of steps is, as one would write it: keys joined by <c>.</c>, and a
        /// sequence element as <c>[]</c>.
        /// </summary>
        private static string PathOf(IEnumerable<string> steps)
        {
            // [spec, containers, [], image] gives spec.containers[].image. No dot goes before the
            // first step or before a [].
            return string.Concat(steps.Select((step, at) =>
                step == Items || at == 0 ? step : "." + step));
        }

        /// <summary>A name being typed at the cursor, after any indentation and dashes.</summary>
        [GeneratedRegex(@"^ *(?:-(?: +))*(?<word>(?:[A-Za-z0-9_./][A-Za-z0-9_.\-/]*)?)$")]
        private static partial Regex NameTyped();

        /// <summary>A value being typed at the cursor, after a key and its colon.</summary>
        [GeneratedRegex(@"^ *(?:- +)*[^\s#'""\[\]{},:][^:#]*: +(?<value>[^\s#'""][^\s#]*|)$")]
        private static partial Regex ValueTyped();

        /// <summary>A comment to the end of the line.</summary>
        [GeneratedRegex(@"(^|\s)#.*$")]
        private static partial Regex Comment();

        /// <summary>
        /// A line as far as its indentation and a mapping entry on it go: where each dash in its
        /// indentation was, whether a key stands after them, and how the line is regarded
        /// around that — not as yaml, but as structure to point into.
        /// </summary>
        private sealed partial record Line
        {
            /// <summary>The line as written, with no comment stripped and no value taken off.</summary>
            public required string Text { get; init; }

            /// <summary>
            /// The columns of the sequence dashes that begin the line, in order — one for a
            /// <c>- one</c>, two for a <c>- - one</c>; empty when the line has none.
            /// </summary>
            public required IReadOnlyList<int> Dashes { get; init; }

            /// <summary>Where what follows the line's indentation and dashes begins, which is where a key on it stands.</summary>
            public required int KeyColumn { get; init; }

            /// <summary>
            /// The key of a mapping entry on the line, or <c>null</c> when there is none, as on
            /// a blank line, a comment, and a value that is only what follows a dash
            /// (<c>- apple</c>).
            /// </summary>
            public string Key { get; init; }

            /// <summary>
            /// How many characters the key takes, for knowing whether a cursor is on it — not
            /// <see cref="Key"/>'s count of them: a quoted key's quotes count too.
            /// </summary>
            public int KeyLength { get; init; }

            /// <summary>A mapping entry's value, when something is written after its colon (<c>- one: two</c>, not an empty one).</summary>
            public string Value { get; init; }

            /// <summary>A line with nothing on it but spaces or a comment, and no dash.</summary>
            public bool IsBlank { get; init; }

            /// <summary>A document marker (<c>---</c> or <c>...</c>) at the start of the line.</summary>
            public bool Separates { get; init; }

            /// <summary>
            /// Whether what its key holds comes on the lines below it — a key with nothing
            /// after it, or only a comment.
            /// </summary>
            public bool Opens => Key is not null && (Value is null || Value.StartsWith('#'));

            /// <summary>Reads a line's indentation, dashes and key, without parsing it as YAML.</summary>
            public static Line Of(string text)
            {
                // Only spaces count as indentation.
                int indent = 0;
                while (indent < text.Length && text[indent] == ' ')
                {
                    indent++;
                }

                // A `-` followed by a space or the line's end is a sequence's dash; several may
                // follow one another for nested sequences.
                List<int> dashes = [];
                // "-foo" is a scalar and not a dash, and "---" is not read as dashes, so it
                // reaches the marker check. A lone "-" at the end of the line is a dash.
                while (indent < text.Length && text[indent] == '-' &&
                    (indent + 1 == text.Length || text[indent + 1] == ' '))
                {
                    dashes.Add(indent);
                    indent++;
                    while (indent < text.Length && text[indent] == ' ')
                    {
                        indent++;
                    }
                }

                string content = text[indent..];

                // A document marker counts only at the very start of the line.
                bool separates = dashes.Count == 0 && indent == 0 &&
                    (content.StartsWith("---", StringComparison.Ordinal) ||
                     content.StartsWith("...", StringComparison.Ordinal));

                // A line holding only "-" has empty content, but its dash keeps it from being
                // blank below.
                bool blank = content.Length == 0 || content.StartsWith('#');
                Match entry = KeyOf().Match(content);
                return new Line
                {
                    Text = text,
                    Dashes = dashes,
                    KeyColumn = indent,
                    Key = entry.Success ? UnquotedKey(entry.Groups["key"].Value) : null,
                    KeyLength = entry.Success ? entry.Groups["key"].Length : 0,
                    // An empty value counts as none.
                    Value = entry.Success && entry.Groups["value"].Success
                        ? entry.Groups["value"].Value.Trim() is { Length: > 0 } value ? value : null
                        : null,
                    IsBlank = blank && dashes.Count == 0,
                    Separates = separates,
                };
            }

            /// <summary>A key's name without its quotes, which YAML allows around a plain scalar.</summary>
            private static string UnquotedKey(string key)
            {
                // Quotes are removed only when the same kind stands at both ends.
                return key.Length >= 2 && key[0] is ('"' or '\'') && key[^1] == key[0]
                    ? key[1..^1]
                    : key;
            }

            /// <summary>A mapping's key before its colon, and the value after it.</summary>
            [GeneratedRegex(@"^(?<key>""[^""]*""|'[^']*'|[^\s#'""\[\]{},:&*!|>%@`](?:[^:#]|:(?! |$))*?) *:(?: +(?<value>.*))?$")]
            private static partial Regex KeyOf();
        }
    }
}
