using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// A YAML text read as its documents, or the syntax problem that stopped the reading. The private constructor and the
/// two factories keep these apart: a text that does not parse has no documents.
/// </summary>
public sealed class ManifestDocuments
{
    private ManifestDocuments(IReadOnlyList<ManifestNode> documents, ManifestProblem? syntax)
    {
        Documents = documents;
        Syntax = syntax;
    }

    /// <summary>The documents, in the order the text holds them.</summary>
    public IReadOnlyList<ManifestNode> Documents { get; }

    /// <summary>Where and why the text does not parse, or none when it does.</summary>
    public ManifestProblem? Syntax { get; }

    /// <summary>A text that parsed into the documents given.</summary>
    public static ManifestDocuments Read(IReadOnlyList<ManifestNode> documents)
    {
        ArgumentNullException.ThrowIfNull(documents);
        return new ManifestDocuments(documents, null);
    }

    /// <summary>A text that does not parse, stopped at <paramref name="span"/> for the reason given.</summary>
    public static ManifestDocuments Failed(string message, ManifestSpan span) => new([], new ManifestProblem
    {
        Kind = ManifestProblemKind.Syntax,
        Severity = ManifestProblemSeverity.Error,
        Span = span,
        Message = message,
    });
}
