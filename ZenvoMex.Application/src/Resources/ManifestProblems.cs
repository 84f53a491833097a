using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

internal static class ManifestProblems
{
    /// <summary>
    /// Kinds are mapped by their names, and any severity other than Warning becomes Error.
    /// Start and end of the span are copied as separate line and column pairs, and Expected stays
    /// null when the domain gives none.
    /// </summary>
    public static ManifestProblem Of(Domain.Resources.ManifestProblem problem)
    {
        return new ManifestProblem
        {
            Kind = Enum.Parse<ManifestProblemKind>(problem.Kind.ToString()),
            Severity = ((problem.Severity == Domain.Resources.ManifestProblemSeverity.Warning) ? Contracts.Resources.ManifestProblemSeverity.Warning : Contracts.Resources.ManifestProblemSeverity.Error),
            Subject = problem.Subject,
            Expected = (problem.Expected.HasValue ? ManifestValueTypes.Of(problem.Expected.Value) : null),
            Allowed = problem.Allowed,
            Message = problem.Message,
            Line = problem.Span.Start.Line,
            Column = problem.Span.Start.Column,
            EndLine = problem.Span.End.Line,
            EndColumn = problem.Span.End.Column
        };
    }
}
