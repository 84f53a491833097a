/*
 * Reason a deletion was refused, given as a required kind and message.
 */
namespace ZenvoMex.Contracts.Resources;

public sealed record ResourceDeleteRefusal
{
    public required ResourceDeleteRefusalKind Kind { get; init; }
    public required string Message { get; init; }
}
