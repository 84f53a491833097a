/*
 * Pairs a secret key with a line number; both are required.
 */
namespace ZenvoMex.Contracts.Resources;

public sealed record SecretBinaryValue
{
    public required string Key { get; init; }
    public required int Line { get; init; }
}
