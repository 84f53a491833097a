/*
 * Flattens a CodeProblem into the shape the editor's script module reads, turning the severity
 * into a string and copying the range unchanged.
 */
namespace Jalronor.Sdk.Ui.Components.Editor;

/// <summary>A <see cref="CodeProblem"/> as the editor's script module reads it.</summary>
internal sealed record CodeEditorProblem
{
    /// <summary>"error" or "warning".</summary>
    public required string Severity { get; init; }

    public required string Message { get; init; }

    public required int Line { get; init; }

    public required int Column { get; init; }

    public required int EndLine { get; init; }

    public required int EndColumn { get; init; }

    /// <summary>
    /// Only the Warning severity becomes "warning" and every other value becomes "error"; lines and
    /// columns pass through exactly as given.
    /// </summary>
    public static CodeEditorProblem Of(CodeProblem problem) => new()
    {
        Severity = problem.Severity == CodeProblemSeverity.Warning ? "warning" : "error",
        Message = problem.Message,
        Line = problem.Line,
        Column = problem.Column,
        EndLine = problem.EndLine,
        EndColumn = problem.EndColumn,
    };
}
