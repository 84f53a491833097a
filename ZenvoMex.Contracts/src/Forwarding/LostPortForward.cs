namespace ZenvoMex.Contracts.Forwarding;

/// <summary>A forward the watcher could not keep: its process exited.</summary>
/// <remarks>
/// Reported, never swallowed — the same rule the other watchers follow: a tunnel that died has
/// to say so, because an operator would rather see the refusal than reload a page that is not
/// reachable any more.
/// </remarks>
public sealed record LostPortForward
{
    /// <summary>The forward that was running when the watcher looked.</summary>
    public required ActivePortForward Forward { get; init; }

    /// <summary>Why it is no longer running — the tool's own reason.</summary>
    public required PortForwardRefusal Refusal { get; init; }
}
