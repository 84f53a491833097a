/*
 * Collected per-resource deletion outcomes, an empty array by default and never null when unset.
 */
using System;
using System.Collections.Generic;

namespace ZenvoMex.Contracts.Resources;

public sealed record ResourceDeletions
{
    public IReadOnlyList<ResourceDeletionOutcome> Outcomes { get; init; } = Array.Empty<ResourceDeletionOutcome>();
}
