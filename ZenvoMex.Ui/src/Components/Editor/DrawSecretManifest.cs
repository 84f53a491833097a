namespace ZenvoMex.Ui.Components.Editor;

using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Ui.Components.Editor;
using ZenvoMex.Contracts.Resources;

/// <summary>
/// Asks for the editor's view of a Secret manifest: its decoded YAML
/// together with hints on the lines that hold binary values.
/// </summary>
internal sealed record DrawSecretManifest : IQuery<SecretManifestDrawn>
{
    /// <summary>
    /// Holds the Secret manifest as the editor has it; it is handed unchanged to the decoder as its
    /// Yaml.
    /// </summary>
    public required string Yaml { get; init; }
}
