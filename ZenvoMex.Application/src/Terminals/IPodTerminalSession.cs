using ZenvoMex.Contracts.Terminals;

namespace ZenvoMex.Application.Terminals;

/// <summary>
/// An open shell (`terminals.md` "Lifecycle").
///
/// Output is delivered with the runtime's chunk boundaries rather than one per write - the frame format's SDK
/// read (`terminals.md` "Tunnel Proxying") does not promise that a reply's payload comes as one bridge event.
/// </summary>
public interface IPodTerminalSession : IAsyncDisposable
{
    /// <summary>The session's end - `null` when the connection ran out before the process reported one (`terminals.md` "Lifecycle")</summary>
    Task<int?> Exited { get; }

    /// <summary>Output as the pod runs it (`terminals.md` "Echo and multiplexing") - ends when the session closes</summary>
    IAsyncEnumerable<byte[]> ReadAsync(CancellationToken cancellationToken);

    /// <summary>Whatever was typed - delivery backpressure is how sending is held back to what the process takes (`terminals.md` "Echo and multiplexing")</summary>
    Task WriteAsync(ReadOnlyMemory<byte> input, CancellationToken cancellationToken);

    /// <summary>The terminal's own size - after the first frame the process redraws to fit (`terminals.md` "Resizing")</summary>
    /// <remarks>
    /// When the session is gone by the time the call runs, the console keeps the screen it has and the connection's own failure says what happened.
    /// </remarks>
    Task ResizeAsync(TerminalSize size, CancellationToken cancellationToken);
}
