namespace ZenvoMex.Contracts.Forwarding;

/// <summary>Why a forward did not start or stopped.</summary>
public enum PortForwardRefusalKind
{
    Unknown,
    Denied,
    Gone,

    /// <summary>The forward failed while it ran.</summary>
    Execution,

    LocalPortInUse,
    PodNotFound,
    RequestFailed,
}
