using Jalronor.Sdk.Application.Commands;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

/* ---- Deleting a resource ---- */

/// <summary>Deletes one resource, answering with the server's own phrase for it — one of
/// the two deliberately unstated, like every verb's 200-or-202 answer.</summary>
public sealed record DeleteResource : ICommand<ResourceDeletion>
{
    public required string Context { get; init; }

    public required string Kind { get; init; }

    public string? Namespace { get; init; }

    public required string Name { get; init; }

    /// <summary>
    /// If left unset, this is the enum's default (zero) member.
    /// </summary>
    public DeletionPropagation Propagation { get; init; }

    /// <summary>
    /// Null means no grace period is given.
    /// </summary>
    public int? GracePeriodSeconds { get; init; }
}
