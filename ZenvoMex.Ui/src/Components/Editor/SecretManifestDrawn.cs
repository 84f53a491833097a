/*
 * Record pairing a secret manifest's YAML text with its code hints and a list of strings named
 * Binary, all required.
 */
using Jalronor.Sdk.Ui.Components.Editor;

namespace ZenvoMex.Ui.Components.Editor;

internal sealed record SecretManifestDrawn
{
    public required string Yaml { get; init; }
    public required IReadOnlyList<CodeHint> Hints { get; init; }
    public required IReadOnlyList<string> Binary { get; init; }
}
