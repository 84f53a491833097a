using System.Diagnostics.CodeAnalysis;

namespace ZenvoMex.Application.Timeline;

/// <summary>
/// One observation by the timeline: a <c>ZenvoMex.Domain.Timeline.ObservedState</c> still present in the
/// cluster, or the disappearance of one that was.
/// </summary>
public sealed record TimelineObservation
{
    /// <summary>Gets the observed state; of a disappeared one, the state it had when last seen.</summary>
    public required ZenvoMex.Domain.Timeline.ObservedState State { get; init; }

    /// <summary>Gets a value indicating whether the observed state is gone from the cluster.</summary>
    public bool Gone { get; init; }

    /// <summary>Gets a value indicating whether the observation is the first of an opening — the existing state.</summary>
    public bool Baseline { get; init; }
}
