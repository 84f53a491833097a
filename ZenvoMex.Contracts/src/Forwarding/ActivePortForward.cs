namespace ZenvoMex.Contracts.Forwarding;

/// <summary>
/// One forward in flight — its id and the workload it leads to — so the caller can tell the UI where it can be reached on the local machine.
/// </summary>
public sealed record ActivePortForward
{
    /// <summary>Unique identifier of this forwarding session.</summary>
    public required Guid Id { get; init; }

    /// <summary>The kube context this forward was opened against.</summary>
    public required string Context { get; init; }
    
    /// <summary>The kind of the anchor the forward was opened from — a pod, a service, a deployment, or something else.</summary>
    public required ForwardTargetKind Kind { get; init; }

    /// <summary>The anchor's namespace the forwarding belongs to.</summary>
    public required string Namespace { get; init; }
    
    /// <summary>The anchor's name the forwarding belongs to. It could be a pod, a service, a deployment or something else.</summary>
    public required string Name { get; init; }

    /// <summary>The port the forward reaches on the workload.</summary>
    public required int RemotePort { get; init; }

    /// <summary>The port the forward answers on this machine.</summary>
    public required int LocalPort { get; init; }

    /// <summary>How many connections are live now — the traffic the UI shows beside a running forward.</summary>
    public int Connections { get; init; }
}
