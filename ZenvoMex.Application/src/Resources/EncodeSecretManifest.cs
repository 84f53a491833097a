namespace ZenvoMex.Application.Resources;

using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

/// <summary>
/// UTF-8 text of a Kubernetes YAML manifest whose <c>stringData</c> pairs are base64-encoded, the binary keys
/// recorded in a manifest keep their raw values, and every other line is unchanged.
/// </summary>
/// <remarks>
/// Result is <see langword="null"/> when the manifest cannot be edited.
/// </remarks>
public sealed record EncodeSecretManifest : IQuery<string?>
{
    /// <summary>
    /// The manifest is parsed before any line is rewritten, so a syntax error yields null rather
    /// than partly encoded text.
    /// </summary>
    public required string Yaml { get; init; }

    /// <summary><c>stringData</c> leaf keys of the manifest that are not UTF-8 text and keep their raw value.</summary>
    public IReadOnlyList<string> Binary { get; init; } = [];
}
