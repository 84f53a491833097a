/*
 * Converts one-based line and column positions in a YAML text into character offsets, and splices
 * text edits into that text. LineStarts records where each line begins, and the other methods
 * index into that list.
 */
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

internal static class ManifestOffsets
{
    public static List<int> LineStarts(string yaml)
    {
        List<int> lines = [0];
        for (int index = 0; index < yaml.Length; index++)
        {
            if (yaml[index] == '\n')
            {
                lines.Add(index + 1);
            }
        }
        return lines;
    }

    public static int OffsetOf(List<int> lines, ManifestPosition position)
    {
        return lines[Math.Clamp(position.Line, 1, lines.Count) - 1] + position.Column - 1;
    }

    public static int LengthOfLine(string yaml, List<int> lines, int line)
    {
        if (line < 1 || line > lines.Count)
        {
            return 0;
        }
        int start = lines[line - 1];
        // The last line ends at the end of the text, and every other line ends just before its
        // '\n'. A trailing '\r' is excluded, so CRLF lines report the same length as LF lines.
        int end = (line < lines.Count ? (lines[line] - 1) : yaml.Length);
        if (end > start && yaml[end - 1] == '\r')
        {
            end--;
        }
        return end - start;
    }

    /// <summary>
    /// Edits are applied from the highest offset down, so each splice leaves the offsets of earlier
    /// edits valid. Each tuple holds a start offset, an end offset and the replacement text.
    /// </summary>
    public static string Applied(string yaml, IEnumerable<(int, int, string)> edits)
    {
        string applied = yaml;
        foreach ((int offset, int end, string inserted) in edits.OrderByDescending(((int offset, int, string) edit) => edit.offset))
        {
            applied = string.Concat(applied.AsSpan(0, offset), inserted.AsSpan(), applied.AsSpan(end));
        }
        return applied;
    }
}
