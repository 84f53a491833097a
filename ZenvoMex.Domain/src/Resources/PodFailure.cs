using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenvoMex.Domain.Resources;

/// <summary>
/// A pod falling into a failing state. Detected between two snapshots rather than on every MODIFIED, because a
/// crash-looping pod emits one every few seconds and the third repeat is no more news than the first.
/// </summary>
public sealed record PodFailure
{
    /// <summary>
    /// The waiting reasons that mean a container has stopped and will not start again on its own.
    /// </summary>
    private static readonly HashSet<string> FailingWaits = new(StringComparer.Ordinal)
    {
        "CrashLoopBackOff",
        "ImagePullBackOff",
        "ErrImagePull",
        "CreateContainerConfigError",
    };

    /// <summary>
    /// Last-termination reasons that end with the process, as OOMKilled does.
    /// </summary>
    private static readonly HashSet<string> FailingEnds = new(StringComparer.Ordinal) { "OOMKilled", "Error" };

    public required string Pod { get; init; }

    public required string Namespace { get; init; }

    /// <summary>The container that failed, or <c>null</c> when the pod as a whole became <c>Failed</c>.</summary>
    public string? Container { get; init; }

    /// <summary>
    /// The failing state — a waiting reason (<c>CrashLoopBackOff</c>), a termination reason (<c>OOMKilled</c>), or the
    /// phase itself (<c>Failed</c>).
    /// </summary>
    public required string Reason { get; init; }

    /// <summary>
    /// The first failing transition observed between the last snapshot and this one, or <c>null</c> when there is none.
    /// </summary>
    public static PodFailure? Between(PodState? before, PodSnapshot now)
    {
        ArgumentNullException.ThrowIfNull(now);

        // A container newly in a failing wait.
        foreach (var container in now.Containers)
        {
            // A container that is absent from the earlier snapshot counts as new. Waits are
            // checked before terminations, and terminations before the phase, and only the first
            // hit is returned.
            if (container.WaitingReason is { } reason && FailingWaits.Contains(reason) &&
                Known(before, container.Name)?.WaitingReason != reason)
            {
                return Of(now, container.Name, reason);
            }
        }

        // A container whose last termination was a failing one, freshly — a count that went up, since the snapshot
        // carries history and a finished container that has long since restarted is not one.
        foreach (var container in now.Containers)
        {
            // For example, RestartCount going from 2 to 3 with "Error" is reported, but 3 again is
            // not. With no earlier snapshot, any count above 0 counts as fresh.
            if (container.LastTerminationReason is { } reason && FailingEnds.Contains(reason) &&
                container.RestartCount > (Known(before, container.Name)?.RestartCount ?? 0))
            {
                return Of(now, container.Name, reason);
            }
        }

        // With no earlier snapshot, a pod already Failed is reported.
        return now.Phase is "Failed" && before?.Phase != "Failed" ? Of(now, null, "Failed") : null;
    }

    /// <summary>
    /// Containers are matched by exact, case-sensitive name, and the first match is taken.
    /// </summary>
    private static ContainerState? Known(PodState? before, string name)
    {
        if (before is null)
        {
            return null;
        }

        foreach (var state in before.Containers)
        {
            if (string.Equals(state.Name, name, StringComparison.Ordinal))
            {
                return state;
            }
        }

        return null;
    }

    private static PodFailure Of(PodSnapshot pod, string? container, string reason)
    {
        return new PodFailure
        {
            Pod = pod.Name,
            Namespace = pod.Namespace ?? string.Empty,
            Container = container,
            Reason = reason,
        };
    }
}
