namespace ZenvoMex.Application.Terminals;

/// <summary>
/// One thing that happened in a running shell, to be handed to whoever forwards the terminal.
/// </summary>
public abstract record PodTerminalEvent;
