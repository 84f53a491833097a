namespace ZenvoMex.Contracts.Logs;

/// <summary>Why a log could not be read.</summary>
public enum PodLogRefusalKind
{
    Other,
    Unavailable,
    PreviousUnavailable,
    ContainerNotYetStarted,
    Unsupported,
    Rejected,
    Forbidden,
    NotFound,
}
