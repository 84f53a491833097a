/*
 * Parses the YAML into documents and returns null on a syntax error; otherwise it passes every
 * document to SecretManifestText.Rewritten, whose writer base64-encodes each value not listed as
 * binary.
 */
namespace ZenvoMex.Application.Resources;

using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Domain.Resources;

/// <summary>Base64-encodes the <c>stringData</c> pairs of an apply-ready Secret YAML manifest.</summary>
internal sealed class EncodeSecretManifestHandler(ManifestTexts texts) :
    IQueryHandler<EncodeSecretManifest, string?>
{
    public Task<string?> HandleAsync(EncodeSecretManifest query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        var documents = texts.DocumentsOf(query.Yaml);
        if (documents.Syntax is not null)
        {
            return Task.FromResult<string?>(null);
        }

        // An ordinal set makes key matches exact and case-sensitive.
        var binary = query.Binary.ToHashSet(StringComparer.Ordinal);
        // A null from the writer keeps a binary key's value raw.
        var rewritten = SecretManifestText.Rewritten(query.Yaml, documents.Documents, _ => true, (key, text, indentation, inFlow) =>
            binary.Contains(key) ? null : SecretData.Written(SecretData.Encode(text), indentation, inFlow));
        return Task.FromResult(rewritten.Yaml);
    }
}
