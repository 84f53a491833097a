/*
 * One cause of a refusal, tied to a named field.
 */
namespace ZenvoMex.Contracts.Resources;

public sealed record ResourceFieldCause
{
    public required string Field { get; init; }
    public required string Message { get; init; }
}
