namespace ZenvoMex.Application.Terminals;

/// <summary>Bytes the shell wrote, in the order they were written.</summary>
/// <param name="Bytes">The written bytes.</param>
public sealed record PodTerminalOutput(byte[] Bytes) : PodTerminalEvent;
