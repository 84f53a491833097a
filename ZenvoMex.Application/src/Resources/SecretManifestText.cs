using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>A Secret's <c>data</c> records rewritten in place in the manifest text.</summary>
internal static class SecretManifestText
{
    /// <summary>Rewrites <paramref name="yaml"/>'s Secret records by <paramref name="rewrite"/> in the documents
    /// <paramref name="holds"/> accepts, and reports the names and lines of the records the rewrite held back.</summary>
    public static (string Yaml, IReadOnlyList<(string Key, int Line)> Held) Rewritten(string yaml, IReadOnlyList<ManifestNode> documents, Func<ManifestMapping, bool> holds, Func<string, string, int, bool, string?> rewrite)
    {
        // Spans give line and column. These line starts turn them into offsets in the unedited
        // text. Every edit is measured against that text and applied only once, at the end.
        var lines = ManifestOffsets.LineStarts(yaml);
        var edits = new List<(int Start, int End, string Written)>();
        var held = new List<(string Key, int Offset, int Line)>();
        foreach (var document in documents.OfType<ManifestMapping>().Where(holds))
        {
            if (document["data"] is not ManifestMapping records || records.Span is null)
            {
                continue;
            }

            // A flow mapping opens with '{' where the data mapping starts. The rewrite is told
            // about it so it can shape the text to fit.
            var isFlow = yaml[ManifestOffsets.OffsetOf(lines, records.Span.Start)] == '{';
            foreach (var record in records.Fields)
            {
                // Null values, non-scalar values and records without spans are left untouched and
                // are not reported as held.
                if (record?.Value is not ManifestScalar value || value.IsNull || value.Span is not { } span || record.NameSpan is not { } nameSpan)
                {
                    continue;
                }

                var start = ManifestOffsets.OffsetOf(lines, span.Start);
                // A block scalar's span starts at its '>' or '|' indicator.
                var isBlock = yaml[start] is '>' or '|';
                var end = EndOf(yaml, lines, span, isBlock);
                // The name's column is passed zero-based.
                var written = rewrite(record.Name, value.Text, nameSpan.Start.Column - 1, isFlow);
                if (written is null)
                {
                    // A null from the rewrite holds the record back. Its offset is kept so its
                    // line can be shifted once the other edits land.
                    held.Add((record.Name, start, nameSpan.Start.Line));
                    continue;
                }

                edits.Add((start, end, Fitted(written, isBlock)));
            }
        }

        var applied = ManifestOffsets.Applied(yaml, edits);
        var moved = new List<(string Key, int Line)>();
        // Held lines count from the original text. Each is moved by the line breaks that earlier
        // edits added or removed. For example, a three-line block rewritten as one line ahead of a
        // held record moves that record up by two.
        moved.AddRange(held.Select(each => (each.Key, each.Line + Moved(yaml, edits, each.Offset))));
        return (applied, moved);
    }

    /// <summary>Where the value ends in the YAML, a block scalar's reckoning its last content line rather than also
    /// its un-indented breaks.</summary>
    private static int EndOf(string yaml, List<int> lines, ManifestSpan at, bool block)
    {
        // The end can fall past the last character, so it is clamped to the text's length.
        var offset = Math.Min(ManifestOffsets.OffsetOf(lines, at.End), yaml.Length);
        // A multi-line block's span ends on a later line. Cutting at the start of that line leaves
        // whatever shares the line in place.
        if (block && offset < yaml.Length && at.End.Line > at.Start.Line)
        {
            return lines[at.End.Line - 1];
        }

        return offset;
    }

    /// <summary>What a block scalar holds is the content lines and exactly one line break closing them, so text for a
    /// block gets a closing break where it lacks one and text for any other value loses its closing break.</summary>
    private static string Fitted(string written, bool block)
    {
        // For example, "abc" for a block becomes "abc\n", while "abc\n" for any other value
        // becomes "abc". Only one closing break is ever added or removed.
        var endsWithBreak = written.EndsWith('\n');
        string fitted;
        if (block && !endsWithBreak)
        {
            fitted = written + "\n";
        }
        else if (!block && endsWithBreak)
        {
            fitted = written[..^1];
        }
        else
        {
            fitted = written;
        }

        return fitted;
    }

    /// <summary>How far what starts at <paramref name="offset"/> has moved by the edits enlarging the text before
    /// it.</summary>
    private static int Moved(string yaml, List<(int Start, int End, string Written)> edits, int offset)
    {
        // Only edits starting before the offset count. An edit that shrinks the text gives a
        // negative shift.
        return edits.Where(edit => edit.Start < offset).Sum(edit => Feeds(edit.Written.AsSpan()) - Feeds(yaml.AsSpan(edit.Start, edit.End - edit.Start)));
    }

    /// <summary>How many line breaks the text holds.</summary>
    private static int Feeds(ReadOnlySpan<char> text) => text.Count('\n');
}
