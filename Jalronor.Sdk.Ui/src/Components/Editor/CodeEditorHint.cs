/*
 * Merges code hints that share a line number into one editor hint per line, joining their texts
 * with the given delimiter.
 */
namespace Jalronor.Sdk.Ui.Components.Editor;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

[ExcludeFromCodeCoverage]
sealed record CodeEditorHint {
    public required int    Line { get; init; }
    public required string Text { get; init; }

    public static CodeEditorHint[] Of(IEnumerable<CodeHint> hints, string delimiter) {
        return hints
            .GroupBy(hint => hint.Line)
            .Select(line => new CodeEditorHint {
                Line = line.Key,
                Text = string.Join(delimiter, line.Select(hint => hint.Text)),
            })
            .ToArray();
    }
}
