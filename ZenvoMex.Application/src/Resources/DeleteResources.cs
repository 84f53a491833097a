using Jalronor.Sdk.Application.Commands;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// Deletes a set of objects, a few at a time, and reports each in turn as it
/// finishes rather than all together at the end.
/// </summary>
public sealed record DeleteResources : ICommand<ResourceDeletions>
{
    /// <summary>The most deletions that take place at once.</summary>
    public const int MostAtOnce = 4;

    /// <summary>
    /// Every deletion in the set runs against this one context.
    /// </summary>
    public required string Context { get; init; }

    /// <summary>As the list's tabs name it.</summary>
    public required string Kind { get; init; }

    /// <summary>
    /// Each entry becomes its own deletion; an empty list gives an empty set of outcomes.
    /// </summary>
    public required IReadOnlyList<NamedResource> Resources { get; init; }

    public DeletionPropagation Propagation { get; init; }

    /// <summary>Null deletes at the object's own grace period.</summary>
    public int? GracePeriodSeconds { get; init; }

    /// <summary>
    /// Told of each deletion as it finishes, from whichever of the four takes
    /// it.
    /// </summary>
    public IProgress<ResourceDeletionOutcome>? Progress { get; init; }
}
