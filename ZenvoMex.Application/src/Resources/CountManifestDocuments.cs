using ZenvoMex.Domain.Resources;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using System.Threading.Tasks;

namespace ZenvoMex.Application.Resources;

/* ---- How many resources a manifest holds ---- */

/// <summary>The resources a manifest holds — every mapping document in its stream, or
/// none when its YAML doesn't parse, so a listing knows how many entries to show while
/// the manifest's still being written.</summary>
public sealed record CountManifestDocuments : IQuery<int?>
{
    public required string Yaml { get; init; }
}

/// <summary>Returns the document count, leaving a broken manifest to the editor to mark.</summary>
internal sealed class CountManifestDocumentsHandler(ManifestTexts texts)
    : IQueryHandler<CountManifestDocuments, int?>
{
    public Task<int?> HandleAsync(CountManifestDocuments query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        var documents = texts.DocumentsOf(query.Yaml);
        // An unparseable manifest gives null rather than 0, so a listing can tell a broken stream
        // from one holding no resources.
        return Task.FromResult(documents.Syntax is not null
            ? (int?)null
            : ManifestReading.Each(documents.Documents).Count);
    }
}
