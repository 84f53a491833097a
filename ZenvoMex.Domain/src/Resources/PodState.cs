using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenvoMex.Domain.Resources;

/// <summary>
/// Watch-observable projection of a pod's scheduling state: its phase and, per container,
/// the waiting reason and restart count. Immutable; equality is value-based, with the phase
/// compared exactly (<see cref="StringComparer.Ordinal"/>).
/// </summary>
public sealed record PodState
{
    public required string Phase
    {
        get;
        init;
    } = null!;

    public IReadOnlyList<ContainerState> Containers
    {
        get;
        init;
    } = Array.Empty<ContainerState>();

    /// <summary>The watch-observable state of <paramref name="pod"/>, copying its containers.</summary>
    public static PodState Of(PodSnapshot pod)
    {
        // A null pod throws rather than yielding an empty state.
        ArgumentNullException.ThrowIfNull(pod);

        // Copies into a new array so later changes to the snapshot's list do not alter this state.
        var containers = new ContainerState[pod.Containers.Count];
        for (var i = 0; i < containers.Length; i++)
        {
            var container = pod.Containers[i];
            containers[i] = new ContainerState(container.Name, container.WaitingReason, container.RestartCount);
        }

        return new PodState { Phase = pod.Phase, Containers = containers };
    }

    /// <summary>
    /// Containers must match in count and order; each pair is compared with ContainerState's own
    /// Equals, so a reordered list counts as a change.
    /// </summary>
    public bool Equals(PodState? other)
        => other is not null
            && string.Equals(Phase, other.Phase, StringComparison.Ordinal)
            && Containers.SequenceEqual(other.Containers);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        // Hashes the phase with the same ordinal comparison Equals uses, so equal states always
        // hash alike.
        hash.Add(Phase, StringComparer.Ordinal);
        foreach (var container in Containers)
        {
            hash.Add(container);
        }

        return hash.ToHashCode();
    }
}
