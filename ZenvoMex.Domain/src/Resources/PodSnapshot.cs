using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenvoMex.Domain.Resources;

/// <summary>
/// A pod's status, reduced to its phase and its containers — what decides whether it is still going to run.
/// </summary>
/// <remarks>
/// Two snapshots are equal when their resource, phase and containers are, so comparing one snapshot to the next tells
/// whether anything about the pod has changed.
/// </remarks>
public sealed record PodSnapshot : ResourceSnapshot
{
    public required string Phase { get; init; }

    // Empty until reduced from a status.
    public IReadOnlyList<ContainerSnapshot> Containers { get; init; } = [];

    /// <summary>
    /// Containers compare in order, so the same containers listed in a different order make the
    /// snapshots unequal.
    /// </summary>
    public bool Equals(PodSnapshot? other)
    {
        return base.Equals(other) &&
               string.Equals(Phase, other.Phase, StringComparison.Ordinal) &&
               Containers.SequenceEqual(other.Containers);
    }

    /// <summary>
    /// Containers are added in order, which keeps the hash consistent with SequenceEqual in Equals.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(base.GetHashCode());
        hash.Add(Phase, StringComparer.Ordinal);
        foreach (var container in Containers)
        {
            hash.Add(container);
        }

        return hash.ToHashCode();
    }
}
