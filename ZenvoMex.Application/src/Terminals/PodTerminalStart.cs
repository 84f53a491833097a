using ZenvoMex.Contracts.Terminals;

namespace ZenvoMex.Application.Terminals;

/// <summary>The answer to starting a pod terminal: the one to read it from, or why there is none.</summary>
public sealed record PodTerminalStart
{
    /// <summary>The terminal the shell is named by; <see langword="null"/> when it was refused.</summary>
    public Guid? Terminal { get; init; }

    /// <summary>Why no shell is running; <see langword="null"/> when it is.</summary>
    public PodTerminalRefusal? Refusal { get; init; }
}
