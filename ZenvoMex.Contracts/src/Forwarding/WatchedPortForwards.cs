namespace ZenvoMex.Contracts.Forwarding;

/// <summary>One look at the forwards the app is running against a cluster.</summary>
/// <remarks>
/// The set is always whole — every forward running for the cluster, not only the ones the poll
/// happened to see — because the page renders the whole list from each observation rather than
/// diffing. The lost forwards travel in the same observation, so a reader of this contract sees
/// one fact instead of two streams to interleave.
/// </remarks>
public sealed record WatchedPortForwards
{
    /// <summary>The forwards running now, oldest-running first.</summary>
    public required IReadOnlyList<ActivePortForward> Forwards { get; init; }

    /// <summary>The forwards the app was holding that ended since this watcher was asked.</summary>
    public IReadOnlyList<LostPortForward> Lost { get; init; } = Array.Empty<LostPortForward>();
}
