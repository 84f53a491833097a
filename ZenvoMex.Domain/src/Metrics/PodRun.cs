namespace ZenvoMex.Domain.Metrics;

/// <summary>
/// What the cluster knows about one pod's own run — its phase and when it started —
/// as opposed to what the pod was asked for and measured.
/// </summary>
public sealed record PodRun
{
    /// <summary>A run the cluster said nothing more about; it reads as running.</summary>
    public static PodRun Unknown { get; } = new() { Phase = PodRunPhase.Running };

    /// <summary>A pod's <c>status.phase</c>, named: "Succeeded" and "Failed" both read as
    /// <see cref="PodRunPhase.Ended"/>, "Pending" — or no phase at all — as
    /// <see cref="PodRunPhase.Pending"/>, and anything else as
    /// <see cref="PodRunPhase.Running"/>.</summary>
    /// <param name="phase">A pod's <c>status.phase</c> exactly as the cluster reports it.</param>
    /// <returns>Where the pod stands in its life.</returns>
    public static PodRunPhase PhaseOf(string phase) => phase switch
    {
        "Succeeded" or "Failed" => PodRunPhase.Ended,
        "Pending" or "" or null => PodRunPhase.Pending,
        _ => PodRunPhase.Running
    };

    /// <summary>How far the pod has gone.</summary>
    public required PodRunPhase Phase { get; init; }

    /// <summary>When the pod itself started, when the cluster reports it.</summary>
    public DateTimeOffset? StartedAt { get; init; }
}
