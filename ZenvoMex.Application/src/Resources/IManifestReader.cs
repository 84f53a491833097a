using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// Reads YAML into the manifest mapping the screens fold their edits into (<c>descriptors.md</c> "The Widget Applying A Value").
///
/// A multi-document text is read document by document (`manifests.md#reading-rules`). The write
/// (<see cref="IManifestWriter"/>) is what comes back out of the mapping after editing.
/// </summary>
public interface IManifestReader
{
    /// <param name="yaml">The YAML text.</param>
    ManifestReading Read(string yaml);

    /// <summary>
    /// The text's documents, read one by one (`manifests.md#documents-and-ordering`).
    /// </summary>
    ManifestDocuments ReadDocuments(string yaml);
}
