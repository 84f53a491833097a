/*
 * Result of one delete: whether the resource was already gone, and an optional refusal.
 */
namespace ZenvoMex.Contracts.Resources;

public sealed record ResourceDeletion
{
    public bool AlreadyGone { get; init; }
    public ResourceDeleteRefusal? Refusal { get; init; }
}
