namespace Jalronor.Sdk.Ui.Components.Editor;

/// <summary>A thing said about a range of the document, underlined there. Lines and columns count from one.</summary>
public sealed record CodeProblem
{
    public required CodeProblemSeverity Severity { get; init; }

    public required string Message { get; init; }

    public required int Line { get; init; }

    public required int Column { get; init; }

    public required int EndLine { get; init; }

    public required int EndColumn { get; init; }
}
