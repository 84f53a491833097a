/*
 * Record carrying a manifest's YAML text with lists of code problems; only Yaml and Marks are
 * required, so Found and Drawn stay null when omitted.
 */
using Jalronor.Sdk.Ui.Components.Editor;

namespace ZenvoMex.Ui.Components.Editor;

internal sealed record ManifestProblemsDrawn
{
    public required string Yaml { get; init; }
    public IReadOnlyList<CodeProblem> Found { get; init; }
    public required IReadOnlyList<CodeProblem> Marks { get; init; }
    public IReadOnlyList<CodeProblem> Drawn { get; init; }
}
