using ZenvoMex.Contracts.Terminals;

namespace ZenvoMex.Application.Terminals;

/// <summary>The answer to <see cref="OpenPodTerminal"/>: a running shell, or why there is none.</summary>
public sealed record PodTerminalOpening
{
    /// <summary>The running shell; <see langword="null"/> when it was refused.</summary>
    public IPodTerminalSession? Session { get; init; }

    /// <summary>Why no shell is running; <see langword="null"/> when it is.</summary>
    public PodTerminalRefusal? Refusal { get; init; }
}
