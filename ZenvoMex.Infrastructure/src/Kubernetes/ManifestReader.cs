using ZenvoMex.Application.Resources;
using ZenvoMex.Domain.Resources;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>The YAML headers read with YamlDotNet, the syntax there is.</summary>
internal sealed class ManifestReader : IManifestReader
{
    private const string TheUnfinishedText = "The node started here is not closed before the text goes on.";

    /// <inheritdoc/>
    public ManifestReading Read(string yaml)
    {
        ArgumentNullException.ThrowIfNull(yaml);

        ManifestDocuments documents = ReadDocuments(yaml);
        if (documents.Syntax is ManifestProblem problem)
        {
            // A syntax error becomes a failed reading at its start position, not an exception.
            return ManifestReading.Failed(ManifestErrors.Syntax(problem.Message), problem.Span.Start);
        }

        return ResourceManifest.From(documents.Documents);
    }

    /// <remarks>
    /// The graph YamlDotNet hands over, every position along the way, none of it read before the
    /// reading says where the parsing stopped: the syntax error of a manifest pasted halfway is a
    /// finding of the manifest, not a reason to leave the editor without one.
    /// </remarks>
    public ManifestDocuments ReadDocuments(string yaml)
    {
        ArgumentNullException.ThrowIfNull(yaml);

        YamlStream stream = [];
        var parser = new Parser(new StringReader(yaml));
        try
        {
            stream.Load(parser);
        }
        catch (YamlException exception)
        {
            // The message comes from the innermost exception, and the span from the outer
            // exception's marks.
            return ManifestDocuments.Failed(Innermost(exception).Message, SpanOf(exception.Start, exception.End));
        }
        catch (InvalidOperationException)
        {
            // YamlDotNet's scanner throws this instead of a YamlException for some malformed text,
            // such as an unclosed flow sequence followed by more lines; the error stands where the
            // parser stopped.
            var stopped = parser.Current;
            return ManifestDocuments.Failed(TheUnfinishedText,
                stopped is null ? SpanOf(Mark.Empty, Mark.Empty) : SpanOf(stopped.Start, stopped.End));
        }

        return ManifestDocuments.Read([.. stream.Documents.Select(document => Node(document.RootNode))]);
    }

    private static ManifestNode Node(YamlNode node) => node switch
    {
        YamlMappingNode mapping => new ManifestMapping
        {
            Span = SpanOf(mapping),
            Fields = [.. mapping.Children.Select(field => new ManifestField
                {
                    Name = field.Key is YamlScalarNode key ? key.Value ?? string.Empty : field.Key.ToString(),
                    Value = Node(field.Value),
                    NameSpan = SpanOf(field.Key),
                })],
        },
        YamlSequenceNode sequence => new ManifestSequence { Span = SpanOf(sequence), Items = [.. sequence.Children.Select(Node)] },
        YamlScalarNode scalar => new ManifestScalar
        {
            Span = SpanOf(scalar),
            Text = scalar.Value ?? string.Empty,
            IsPlain = scalar.Style is ScalarStyle.Plain or ScalarStyle.Any,
            Tag = scalar.Tag.IsEmpty || scalar.Tag.IsNonSpecific ? null : scalar.Tag.Value,
        },
        _ => new ManifestScalar { Span = SpanOf(node), Text = string.Empty, IsPlain = true },
    };

    private static ManifestSpan SpanOf(YamlNode node) => SpanOf(node.Start, node.End);

    private static ManifestSpan SpanOf(Mark start, Mark end) => new()
    {
        Start = new ManifestPosition { Line = (int)start.Line, Column = (int)start.Column },
        End = new ManifestPosition { Line = (int)end.Line, Column = (int)end.Column },
    };

    private static Exception Innermost(Exception exception)
    {
        while (exception.InnerException is not null)
        {
            exception = exception.InnerException;
        }

        return exception;
    }
}
