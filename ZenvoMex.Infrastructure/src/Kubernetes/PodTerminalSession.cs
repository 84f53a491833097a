using System.IO;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Channels;

using ZenvoMex.Application.Terminals;
using ZenvoMex.Contracts.Terminals;

using Microsoft.Extensions.Logging;

namespace ZenvoMex.Infrastructure.Kubernetes;

// A terminal on a pod over the exec subresource's websocket. Every
// message leads with a channel byte: stdin 0, stdout 1, stderr 2,
// the command's status 3 and resizes 4. Output is handed on through
// a bounded channel; sends are made one at a time.
internal sealed class PodTerminalSession :
    IPodTerminalSession,
    IAsyncDisposable {

    // How long the socket is still read after the status arrived.
    internal static readonly TimeSpan TheEndGrace = TimeSpan.FromMilliseconds(500);

    // The pause between end-of-input attempts while letting go.
    internal static readonly TimeSpan TheHangUpPause = TimeSpan.FromMilliseconds(150);

    // The point at which letting go stops waiting for the shell.
    internal static readonly TimeSpan TheLastResort = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Each receive reads at most this many bytes, so one message may arrive in several pieces.
    /// </summary>
    internal const int TheBuffer = 16384;

    internal const int ThePendingLimit = 1_048_576;

    /// <summary>
    /// At most this many chunks wait in the channel before the receive loop is held.
    /// </summary>
    internal const int TheMostChunksPending = 64;

    private const byte TheInput = 0;

    private const byte TheOutput = 1;

    private const byte TheErrors = 2;

    private const byte TheStatus = 3;

    private const byte TheSizes = 4;

    // ^C and ^D: an interrupt and an end of input.
    private const byte TheInterrupt = 3;

    private const byte TheEndOfInput = 4;

    private readonly WebSocket _socket;

    private readonly TimeProvider _time;

    private readonly string _terminal;

    private readonly ILogger _log;

    private readonly Channel<byte[]> _read;

    private readonly TaskCompletionSource<int?> _exited;

    private readonly TaskCompletionSource<string> _said;

    private readonly SemaphoreSlim _sending;

    private readonly CancellationTokenSource _over;

    private Task _running = Task.CompletedTask;

    private int _disposed;

    private bool _ended;

    private PodTerminalSession(
        WebSocket socket,
        TimeProvider time,
        string terminal,
        ILogger log) {

        _socket = socket;
        _time = time;
        _terminal = terminal;
        _log = log;
        _read = Channel.CreateBounded<byte[]>(new BoundedChannelOptions(TheMostChunksPending) {
            SingleReader = true,
            SingleWriter = true,
            // Holds the receive loop rather than dropping output.
            FullMode = BoundedChannelFullMode.Wait
        });
        _exited = new TaskCompletionSource<int?>(TaskCreationOptions.RunContinuationsAsynchronously);
        _said = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        _sending = new SemaphoreSlim(1, 1);
        _over = new CancellationTokenSource();
    }

    // Completes with the command's exit code, or null when none was
    // reported or the session was disposed first.
    public Task<int?> Exited => _exited.Task;

    /// <summary>
    /// On success the session is returned with a null failure. When the connection ends at once
    /// with a failure status and no output, the session is null and the failure is returned
    /// instead.
    /// </summary>
    public static async Task<(PodTerminalSession Session, string Failure)> StartAsync(
        WebSocket socket,
        TerminalSize size,
        TimeSpan grace,
        TimeProvider time,
        string terminal,
        ILogger log,
        CancellationToken cancellationToken) {

        ArgumentNullException.ThrowIfNull(socket);
        ArgumentNullException.ThrowIfNull(time);
        ArgumentNullException.ThrowIfNull(terminal);
        ArgumentNullException.ThrowIfNull(log);

        var session = new PodTerminalSession(socket, time, terminal, log);

        try {
            // The size is sent before the read loop starts, so the first output is already laid
            // out for it.
            await session.ResizeAsync(size, cancellationToken).ConfigureAwait(false);

            // CancellationToken.None keeps the caller's token from stopping the loop, which runs
            // until disposal or the end of the connection.
            session._running = Task.Run(session.RunAsync, CancellationToken.None);

            using (var silence = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken)) {
                // Waits for the first output, the end of the
                // connection, or the grace, whichever comes first.
                await Task.WhenAny(
                    session._read.Reader.WaitToReadAsync(silence.Token).AsTask(),
                    session._running,
                    Task.Delay(grace, time, silence.Token)).ConfigureAwait(false);

                // Cancels whichever wait lost, so no delay or channel wait is left pending.
                await silence.CancelAsync().ConfigureAwait(false);

                cancellationToken.ThrowIfCancellationRequested();
            }
        } catch {
            // Letting go also tears down the read loop that may already be running.
            await session.DisposeAsync().ConfigureAwait(false);

            throw;
        }

        // A connection that ended without output and with a status
        // that carries no exit code but a failure is reported as
        // that failure rather than as a session.
        if (session._running.IsCompleted && !session._read.Reader.TryPeek(out _)) {
            // The loop has completed, and its finally block has always set _said.
            var (code, failure) = PodTerminals.StatusOf(await session._said.Task.ConfigureAwait(false));

            if (code is null && failure is not null) {
                await session.DisposeAsync().ConfigureAwait(false);

                return (null, failure);
            }
        }

        return (session, null);
    }

    /// <summary>
    /// RunAsync is the only reader of the socket and the only writer of the channel, which
    /// SingleReader and SingleWriter rely on.
    /// </summary>
    private async Task RunAsync() {
        string said = null;
        CancellationTokenSource grace = null;
        CancellationTokenSource ending = null;
        var status = new MemoryStream();

        try {
            var buffer = new byte[TheBuffer];
            // This stays null between messages, and it holds the current message's channel across
            // its pieces.
            byte? channel = null;

            try {
                var token = _over.Token;

                while (true) {
                    var received = await _socket.ReceiveAsync(buffer.AsMemory(), token).ConfigureAwait(false);

                    if (received.MessageType == WebSocketMessageType.Close) {
                        break;
                    }

                    var rest = buffer.AsMemory(0, received.Count);

                    if (channel is null && !rest.IsEmpty) {
                        // Only the first piece of a message carries
                        // its channel byte.
                        channel = rest.Span[0];
                        // A piece with only the channel byte leaves rest empty, so nothing is
                        // handed over.
                        rest = rest.Slice(1);
                    }

                    if (channel is TheOutput or TheErrors) {
                        if (!rest.IsEmpty) {
                            await HandOverAsync(
                                rest.ToArray(),
                                token
                            ).ConfigureAwait(false);
                        }
                    } else if (channel is TheStatus) {
                        // Status pieces are gathered until the message ends, because one status
                        // may span several receives.
                        status.Write(rest.Span);
                    }

                    if (received.EndOfMessage) {
                        // Only the first status counts; later ones are ignored.
                        if (channel is TheStatus && said is null) {
                            // GetBuffer may be longer than the data written, so only Length bytes
                            // are decoded.
                            said = Encoding.UTF8.GetString(status.GetBuffer(), 0, (int)status.Length);

                            // Nothing more is sent once the status
                            // is in, and the socket is read only
                            // for the grace after it.
                            Volatile.Write(ref _ended, true);
                            // This is the start of the 500 ms window after the status for output
                            // that is still arriving.
                            grace = new CancellationTokenSource(TheEndGrace, _time);
                            ending = CancellationTokenSource.CreateLinkedTokenSource(_over.Token, grace.Token);
                            token = ending.Token;
                        }

                        // The next message leads with its own channel.
                        channel = null;
                    }
                }
            } catch (Exception exception) when (exception is OperationCanceledException or IOException or ObjectDisposedException or WebSocketException or InvalidOperationException) {
                // The connection ended without a close frame, or the
                // session is being torn down.
            } finally {
                // Whatever ended this, nothing more is coming: the
                // status is answered with what there is, an empty
                // one when none arrived.
                ending?.Dispose();
                grace?.Dispose();

                // This is set again here for endings without a status, so sends stop after any
                // end.
                Volatile.Write(ref _ended, true);
                _said.TrySetResult(said ?? string.Empty);
                // A disposal that came first has already set null, and TrySetResult leaves that
                // value in place.
                _exited.TrySetResult(said is null ? null : PodTerminals.StatusOf(said).exitCode);
                // Completing the writer ends the consumer's ReadAsync enumeration once the queued
                // chunks are drained.
                _read.Writer.TryComplete();
            }
        } finally {
            status.Dispose();
        }
    }

    // Hands a chunk of output to the consumer, waiting while the
    // channel is full.
    private async ValueTask HandOverAsync(byte[] chunk, CancellationToken cancellationToken) {
        // Once disposed, output is dropped rather than waited on, because the writer is already
        // completed.
        if (Volatile.Read(ref _disposed) == 1) {
            return;
        }

        try {
            await _read.Writer.WriteAsync(chunk, cancellationToken).ConfigureAwait(false);
        } catch (ChannelClosedException) {
            // The consumer ended while the write was waiting.
        }
    }

    public async IAsyncEnumerable<byte[]> ReadAsync([EnumeratorCancellation] CancellationToken cancellationToken) {
        await foreach (var each in _read.Reader.ReadAllAsync(cancellationToken).ConfigureAwait(false)) {
            yield return each;
        }
    }

    // Sends the terminal's size on the resize channel.
    public Task ResizeAsync(TerminalSize size, CancellationToken cancellationToken) {
        ArgumentNullException.ThrowIfNull(size);

        // Both values are clamped to at least 1, so a zero or negative size is sent as 1.
        var json = string.Create(
            System.Globalization.CultureInfo.InvariantCulture,
            $"{{\"Width\":{Math.Max(1, size.Columns)},\"Height\":{Math.Max(1, size.Rows)}}}");

        return Volatile.Read(in _disposed) == 1
            ? Task.CompletedTask
            : SendAsync(TheSizes, Encoding.UTF8.GetBytes(json), cancellationToken);
    }

    public Task WriteAsync(ReadOnlyMemory<byte> input, CancellationToken cancellationToken) {
        return Volatile.Read(in _disposed) == 1
            ? Task.CompletedTask
            : SendAsync(TheInput, input.Span, cancellationToken);
    }

    public ValueTask DisposeAsync() {
        // Only the first call does the work; repeated calls return at once.
        if (Interlocked.Exchange(ref _disposed, 1) == 1) {
            return ValueTask.CompletedTask;
        }

        _read.Writer.TryComplete();
        // Callers waiting on Exited see null when they dispose before the status arrives.
        _exited.TrySetResult(null);

        // Letting go of the shell takes its time and is not waited for.
        _ = Task.Run(LetGoLoggedAsync, CancellationToken.None);

        return ValueTask.CompletedTask;
    }

    private async Task LetGoLoggedAsync() {
        try {
            await LetGoAsync().ConfigureAwait(false);
        } catch (Exception exception) {
            // A task nobody observes.
            BackgroundLog.LettingGoFailed(_log, _terminal, exception);
        }
    }

    private async Task LetGoAsync() {
        // Cancelling this source stops the last-resort delay once letting go is over.
        using var giving = new CancellationTokenSource();

        try {
            var lastResort = Task.Delay(TheLastResort, _time, giving.Token);

            // An interrupt first, then end-of-input until the pod's
            // side ends or the last resort passes.
            await SendAsync(TheInput, [TheInterrupt], CancellationToken.None).ConfigureAwait(false);

            // Each pass waits up to 150 ms for the loop to end and then sends another ^D, for up
            // to 30 s in all.
            while (!await EndedWithinAsync(TheHangUpPause, lastResort).ConfigureAwait(false)) {
                // The loop has not ended, so the shell is left as it is.
                if (lastResort.IsCompleted) {
                    BackgroundLog.ShellMayBeLeftRunning(_log, _terminal, TheLastResort);
                    break;
                }

                await SendAsync(TheInput, [TheEndOfInput], CancellationToken.None).ConfigureAwait(false);
            }
        } finally {
            // The socket is aborted rather than closed, so that no
            // close handshake is waited for, and the read loop is
            // awaited before anything it uses is disposed.
            await giving.CancelAsync().ConfigureAwait(false);
            await _over.CancelAsync().ConfigureAwait(false);

            _socket.Abort();

            // The abort and the _over cancel guarantee this await finishes.
            await _running.ConfigureAwait(false);

            _socket.Dispose();
            _over.Dispose();
            _sending.Dispose();
        }
    }

    // Returns true when the read loop has ended within the limit or
    // before the last resort, false otherwise.
    private Task<bool> EndedWithinAsync(System.TimeSpan limit, Task lastResort) {
        // The inner function disposes this source, so it is not disposed on an early path.
        var waiting = new CancellationTokenSource();

        return Await(waiting, limit, lastResort);

        async Task<bool> Await(CancellationTokenSource waiting, TimeSpan limit, Task lastResort) {
            using (waiting) {
                // Whichever finishes first, the loop's end, the pause, or the last resort, ends
                // the wait.
                await Task.WhenAny(_running, Task.Delay(limit, _time, waiting.Token), lastResort).ConfigureAwait(false);
                await waiting.CancelAsync().ConfigureAwait(false);

                return _running.IsCompleted;
            }
        }
    }

    // A frame on the given channel; nothing is sent once the
    // session has ended.
    private Task SendAsync(byte channel, ReadOnlySpan<byte> bytes, CancellationToken cancellationToken) {
        if (Volatile.Read(in _ended)) {
            return Task.CompletedTask;
        }

        // For example, channel 4 with a body of 3 bytes becomes a 4-byte frame.
        byte[] message = [channel, .. bytes];

        return SendAsync(message, cancellationToken);
    }

    /// <summary>
    /// The semaphore lets only one send run at a time, because a WebSocket allows only one
    /// outstanding send.
    /// </summary>
    private async Task SendAsync(byte[] message, CancellationToken cancellationToken) {
        try {
            await _sending.WaitAsync(cancellationToken).ConfigureAwait(false);
        } catch (ObjectDisposedException) {
            // Disposed while the wait was pending.
            return;
        }

        try {
            await _socket.SendAsync(new ArraySegment<byte>(message), WebSocketMessageType.Binary, endOfMessage: true, cancellationToken).ConfigureAwait(false);
        } catch (Exception exception) when (exception is WebSocketException or ObjectDisposedException or IOException or InvalidOperationException) {
            // Best-effort: a send on a connection that has gone is
            // dropped.
        } finally {
            try {
                // This can run after LetGoAsync has disposed the gate.
                _sending.Release();
            } catch (ObjectDisposedException) {
                // The gate was disposed behind this send.
            }
        }
    }
}
