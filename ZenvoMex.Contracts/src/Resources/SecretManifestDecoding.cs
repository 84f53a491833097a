/*
 * Secret manifest as YAML text, plus its binary keys with their lines.
 */
namespace ZenvoMex.Contracts.Resources;

public sealed record SecretManifestDecoding
{
    public required string Yaml { get; init; }
    public required IReadOnlyList<SecretBinaryValue> Binary { get; init; }
}
