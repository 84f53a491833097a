namespace ZenvoMex.Contracts.Forwarding;

/// <summary>`kubectl port-forward` reported that the tunnel is open.</summary>
/// <remarks>
/// The local port comes from the tool's own announcement rather than from the request, so when
/// the request asked for port 0 the page learns — and can show — where to point its browser.
/// </remarks>
public sealed record Listening : PortForwardEvent
{
    /// <summary>The local port actually bound.</summary>
    public required int LocalPort { get; init; }

    /// <summary>The pod serving the tunnel.</summary>
    public required string Pod { get; init; }
}
