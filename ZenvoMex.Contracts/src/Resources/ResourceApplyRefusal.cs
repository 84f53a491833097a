/*
 * Immutable record of a refused apply, with a required kind and message and an optional subject
 * plus line and column position.
 */
using System;
using System.Collections.Generic;

namespace ZenvoMex.Contracts.Resources;

public sealed record ResourceApplyRefusal
{
    public required ResourceApplyRefusalKind Kind { get; init; }
    public required string Message { get; init; }
    public string? Subject { get; init; }
    public int? Line { get; init; }
    public int? Column { get; init; }

    /// <summary>
    /// Causes and Conflicts default to empty arrays, so they are never null when left unset.
    /// </summary>
    public IReadOnlyList<ResourceFieldCause> Causes { get; init; } = Array.Empty<ResourceFieldCause>();

    public IReadOnlyList<ResourceFieldConflict> Conflicts { get; init; } = Array.Empty<ResourceFieldConflict>();
}
