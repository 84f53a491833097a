namespace ZenvoMex.Contracts.Forwarding;

/// <summary>One observation from a tunnel that is still running.</summary>
/// <remarks>
/// A base rather than one record per event because the watcher yields a stream of either kind
/// from one consumer — the same shape as the rollout watcher's events.
/// </remarks>
public abstract record PortForwardEvent;
