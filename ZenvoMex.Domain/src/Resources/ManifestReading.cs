using System.Collections.Generic;
using System.Linq;
using Jalronor.Sdk.Domain;

namespace ZenvoMex.Domain.Resources;

/// <summary>
/// The outcome of reading one manifest — the document or the failure, never both.
/// </summary>
public sealed class ManifestReading
{
    /// <summary>
    /// Private, so only Read and Failed build one, which keeps a document and a failure from
    /// appearing together.
    /// </summary>
    private ManifestReading(ResourceManifest? manifest, Result outcome, ManifestPosition? position)
    {
        Manifest = manifest;
        Outcome = outcome;
        Position = position;
    }

    /// <summary>The read document, when the read succeeded.</summary>
    public ResourceManifest? Manifest { get; }

    /// <summary>Success or the friendly failure; always present.</summary>
    public Result Outcome { get; }

    /// <summary>The failure position, when one applies.</summary>
    public ManifestPosition? Position { get; }

    /// <summary>
    /// Builds a succeeded reading over a document.
    /// </summary>
    public static ManifestReading Read(ResourceManifest manifest)
    {
        // A succeeded reading always carries a document; a null one throws here instead.
        ArgumentNullException.ThrowIfNull(manifest);
        return new ManifestReading(manifest, Result.Success(), null);
    }

    /// <summary>
    /// Builds a failed reading, optionally located in the document.
    /// </summary>
    public static ManifestReading Failed(Error error, ManifestPosition? position = null)
    {
        // Never carries a document, so Manifest is null whenever Outcome is a failure.
        return new ManifestReading(null, Result.Failure(error), position);
    }

    /// <summary>
    /// Reads each document of a stream, skipping the empty ones, in order. Each keeps a
    /// number and, when it has one, the machine kind and name its header declares — enough to
    /// pick a document and to recognise one without rendering it.
    /// </summary>
    /// <remarks>
    /// A document reports its own location, so a failure inside one is ordinary: it is carried
    /// on that reading rather than thrown, and the others read on.
    /// </remarks>
    public static IReadOnlyList<ManifestDocumentReading> Each(IReadOnlyList<ManifestNode> documents)
    {
        ArgumentNullException.ThrowIfNull(documents);
        // Empty documents are dropped before numbering, so Number counts only the kept ones: for
        // documents [empty, A, B], A gets 1 and B gets 2. Each document is read alone through
        // From([document]), so a failure in one stays on its own reading.
        return
        [
            .. documents
                .Where(document => !ResourceManifest.IsEmpty(document))
                .Select((document, index) => new ManifestDocumentReading
                {
                    Number = index + 1,
                    Start = document.Span?.Start ?? new ManifestPosition { Line = 1, Column = 1 },
                    Kind = document is ManifestMapping map ? ResourceManifest.TextOf(map["kind"]) : null,
                    Name = document is ManifestMapping mapping && mapping["metadata"] is ManifestMapping meta
                        ? ResourceManifest.TextOf(meta["name"])
                        : null,
                    Reading = ResourceManifest.From([document]),
                }),
        ];
    }
}
