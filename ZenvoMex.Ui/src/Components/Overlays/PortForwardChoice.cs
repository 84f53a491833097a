namespace ZenvoMex.Ui.Components.Overlays;

/// <summary>What a forwarding dialog collected: the pod's port and the port it is reached on.</summary>
public sealed record PortForwardChoice
{
    /// <summary>The pod's own port, forwarded to.</summary>
    public required int RemotePort { get; init; }

    /// <summary>The port to reach it on.</summary>
    public required int LocalPort { get; init; }
}
