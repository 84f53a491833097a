using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using System.Linq;
using System.Threading.Tasks;

namespace ZenvoMex.Application.Resources;

/* ---- A manifest's Secrets decoded for editing ---- */

/// <summary>Renders each Secret document's data — and stringData — as plain block text,
/// for the screen to edit. Binary values refuse one by one, in place, their encoded
/// forms kept: the context menu's Decode, done across the whole manifest.</summary>
public sealed record DecodeSecretManifest : IQuery<SecretManifestDecoding?>
{
    public required string Yaml { get; init; }
}

/// <summary>The document's Secrets decoded — none at all means none asked to decode.</summary>
internal sealed class DecodeSecretManifestHandler(ManifestTexts texts)
    : IQueryHandler<DecodeSecretManifest, SecretManifestDecoding?>
{
    public Task<SecretManifestDecoding?> HandleAsync(
        DecodeSecretManifest query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        var documents = texts.DocumentsOf(query.Yaml);
        // A parse error, or no mapping whose kind is exactly the scalar "Secret", gives null and
        // leaves the text unchanged. A Secret that can't be found can't be decoded.
        if (documents.Syntax is not null
            || !documents.Documents.OfType<ManifestMapping>().Any(IsASecret))
            return Task.FromResult<SecretManifestDecoding?>(null);
        // Only documents that pass IsASecret are rewritten, so values in other documents keep
        // their encoded text.
        var rewritten = SecretManifestText.Rewritten(
            query.Yaml, documents.Documents, IsASecret,
            rewrite: (_, text, indentation, inFlow) =>
            {
                var value = SecretData.Decode(text);
                // Returning null leaves the value as written. That happens when it doesn't decode,
                // or when it decodes to binary, which can't be shown as block text.
                return value is null || value.IsBinary ? null : SecretData.Written(value.Text, indentation, inFlow);
            });
        return Task.FromResult<SecretManifestDecoding?>(new SecretManifestDecoding
        {
            Yaml = rewritten.Yaml,
            Binary = rewritten.Held.Select(item => new SecretBinaryValue
            {
                Key = item.Key,
                Line = item.Line
            }).ToList()
        });
    }

    /// <summary>Whether a document is a Secret, by its declared kind.</summary>
    private static bool IsASecret(ManifestMapping document)
        => document["kind"] is ManifestScalar { Text: "Secret" };
}
