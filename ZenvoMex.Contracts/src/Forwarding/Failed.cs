namespace ZenvoMex.Contracts.Forwarding;

/// <summary>
/// <c>Failed</c> event — the forwarding did not start, and why.
/// </summary>
public sealed record Failed : PortForwardEvent
{
    /// <summary>The refusal that stopped the forward.</summary>
    public required PortForwardRefusal Refusal { get; init; }
}
