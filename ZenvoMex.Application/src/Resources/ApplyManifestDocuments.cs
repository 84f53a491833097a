using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

// What a command carries
//
//     the context, the namespace a namespaced document defaults to, and the yaml
//
// This is the multi-document apply. Where one manifest is one document, this runs every document
// in the manifest: read them all first, then apply each in turn. A manifest that will not read
// fails the command before any document is written, so a manifest is never half applied because of
// bad syntax — the documents the cluster refuses are reported per document afterwards.
public sealed record ApplyManifestDocuments : ICommand<ManifestDocumentsApplication>
{
    public required string Context { get; init; }

    public string? Namespace { get; init; }

    public required string Yaml { get; init; }
};

internal sealed class ApplyManifestDocumentsHandler
    (ManifestTexts texts, IClusterGateway gateway)
    : ICommandHandler<ApplyManifestDocuments, ManifestDocumentsApplication>
{
    /// <summary>
    /// A namespaced document that names no namespace, under a command that names none either, lands
    /// here.
    /// </summary>
    const string TheDefaultNamespace = "default";

    public async Task<ManifestDocumentsApplication> HandleAsync
        (ApplyManifestDocuments command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        ManifestDocuments documents = texts.DocumentsOf(command.Yaml);

        // A manifest that will not read at all refuses the whole command rather than applying half
        // of it.
        if (documents.Syntax is { } syntax)
            return new ManifestDocumentsApplication
            {
                Refusal = ManifestApplications.Refused(ManifestErrors.Syntax(syntax.Message), syntax.Span.Start).Refusal,
            };

        // Line starts are found once for the whole text and reused for each document's line
        // length, rather than rescanned per document.
        List<int> lineStarts = ManifestOffsets.LineStarts(command.Yaml);
        var applications = new List<ManifestDocumentApplication>();

        // Documents go one at a time, in manifest order, each awaited before the next. A refused
        // document is recorded and the rest still run.
        foreach (ManifestDocumentReading reading in ManifestReading.Each(documents.Documents))
            applications.Add(new ManifestDocumentApplication
            {
                Number = reading.Number,
                Line = reading.Start.Line,
                LineLength = ManifestOffsets.LengthOfLine(command.Yaml, lineStarts, reading.Start.Line),
                Kind = reading.Kind,
                Name = reading.Name,
                Application = await ApplyAsync(command, reading.Reading, cancellationToken),
            });

        return new ManifestDocumentsApplication { Documents = applications };
    }

    async Task<ResourceApplication> ApplyAsync
        (ApplyManifestDocuments command, ManifestReading reading, CancellationToken cancellationToken)
    {
        // A document without a kind or an apiVersion cannot even be looked up.
        if (reading.Manifest is not { } manifest)
            return ManifestApplications.Refused(reading);

        // Discovery runs per document, since each document may name its own apiVersion and kind.
        ResourceTypeDiscovery discovery = await gateway.DiscoverAsync
            (command.Context, manifest.ApiVersion, manifest.Kind, cancellationToken);

        if (discovery.Type is not { } type)
            return ManifestApplications.Refused
                (discovery.Outcome.Error, null);

        // A namespaced document with no namespace of its own lands where the command names, or in
        // default — the same rule a single manifest follows.
        if (type.IsNamespaced && manifest.Namespace is null)
            manifest = manifest.InNamespace(command.Namespace ?? TheDefaultNamespace);

        // Each document is written with its version set to null, so no version it carries is sent
        // with the write.
        ResourceWriting writing = await gateway.ApplyAsync
            (command.Context, type, manifest.AtVersion(null), false, false, cancellationToken);

        return ManifestApplications.Of(type, writing);
    }
}
