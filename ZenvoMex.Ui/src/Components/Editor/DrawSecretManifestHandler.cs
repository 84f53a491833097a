namespace ZenvoMex.Ui.Components.Editor;

using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Ui.Components.Editor;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Resources;
using Microsoft.Extensions.Localization;

/// <summary>
/// Turns the decoder's answer into what the editor needs: the decoded YAML,
/// a hint on each binary value's line and the keys of those binary values.
/// </summary>
internal sealed class DrawSecretManifestHandler(IDispatcher dispatcher, IStringLocalizer<ManifestEditor> text) : IQueryHandler<DrawSecretManifest, SecretManifestDrawn>
{
    public async Task<SecretManifestDrawn?> HandleAsync(DrawSecretManifest query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var decoded = await dispatcher
            .QueryAsync(new DecodeSecretManifest { Yaml = query.Yaml }, cancellationToken)
            .ConfigureAwait(false);
        // A null answer from the decoder yields no drawn manifest, so the editor gets null rather
        // than an empty result.
        if (decoded is null)
        {
            return null;
        }

        // The localized label is looked up once and shared by every hint.
        string label = text["ManifestEditor_Binary"];
        var hints = new List<CodeHint>(decoded.Binary.Count);
        var keys = new List<string>(decoded.Binary.Count);
        // Hints and keys stay in the decoder's order, so the nth hint and the nth key come from
        // the same binary value. Both lists are empty when no value is binary.
        foreach (var value in decoded.Binary)
        {
            hints.Add(new CodeHint { Line = value.Line, Text = label });
            keys.Add(value.Key);
        }

        return new SecretManifestDrawn { Yaml = decoded.Yaml, Hints = hints, Binary = keys };
    }
}
