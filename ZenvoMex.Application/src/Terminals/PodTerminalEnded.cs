namespace ZenvoMex.Application.Terminals;

/// <summary>The terminal of a running shell finished - an exit code, or its abnormal end.</summary>
public sealed record PodTerminalEnded(int? ExitCode) : PodTerminalEvent;
