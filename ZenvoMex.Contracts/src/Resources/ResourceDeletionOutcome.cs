/*
 * Pairs a named resource with the deletion result it got.
 */
namespace ZenvoMex.Contracts.Resources;

public sealed record ResourceDeletionOutcome
{
    public required NamedResource Resource { get; init; }
    public required ResourceDeletion Deletion { get; init; }
}
