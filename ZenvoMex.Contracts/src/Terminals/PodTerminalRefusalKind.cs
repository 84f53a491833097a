namespace ZenvoMex.Contracts.Terminals;

/// <summary>Why a terminal would not open.</summary>
public enum PodTerminalRefusalKind
{
    Unknown,
    AbsentPod,
    AbsentContainer,
    ContainerNotRunning,
    ShellNotFound,
    Forbidden,
}
