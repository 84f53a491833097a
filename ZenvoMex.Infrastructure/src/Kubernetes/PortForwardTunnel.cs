using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>
/// Carries one relay connection over the port-forward WebSocket a kubelet hands one back.
/// </summary>
/// <remarks>
/// <para>
/// The stream speaks channels, not bytes: per message a byte names the channel and the payload
/// follows — channel zero being the bytes of the connection among the forwarded port,
/// channel one the words the other end had to say about the attempt. The first two bytes of
/// each channel carry its port; this tunnel swallows them once and never counts them again.
/// </para>
/// </remarks>
internal static class PortForwardTunnel
{
    /// <summary>
    /// Channel numbers follow the kubelet's port-forward protocol: an even/odd pair per forwarded
    /// port, and this tunnel carries exactly one port.
    /// </summary>
    private const byte TheData = 0;

    private const byte TheErrors = 1;

    /// <summary>
    /// Each channel's first two bytes are the forwarded port, little-endian, sent once before any
    /// payload.
    /// </summary>
    private const int ThePortBytes = 2;

    /// <summary>
    /// Up reads into a rented buffer one byte longer so the channel byte and a full read fit in a
    /// single message.
    /// </summary>
    private const int TheBuffer = 32 * 1024;

    /// <summary>
    /// Carries <paramref name="connection"/> and <paramref name="socket"/> at each other until
    /// either side is gone, answering what the pod had to say about the connection.
    /// </summary>
    /// <remarks>
    /// An attempt that reached a port the pod could not connect to is answered with a message
    /// on the error channel before the close — the words are why it failed, and the empty
    /// answer is why something else did.
    /// </remarks>
    public static async Task<string> CarryAsync(WebSocket socket, Stream connection,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(socket);
        ArgumentNullException.ThrowIfNull(connection);

        var said = new StringBuilder();

        // One side being gone is the news both directions wait for.
        using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        try
        {
            // A failure of either direction is the news the other direction had best not wait for.
            var toPod = UpAsync(connection, socket, cancellation.Token);
            var toCaller = DownAsync(socket, connection, said, cancellation.Token);
            // Either direction finishing is enough; the other is then cancelled rather than left
            // waiting on a peer that will not answer.
            await Task.WhenAny(toPod, toCaller).ConfigureAwait(false);
            // Cancelled before the abort, so a direction still awaiting a read sees cancellation
            // rather than a bare socket fault; both are swallowed by Gone.
            await cancellation.CancelAsync().ConfigureAwait(false);

            // Whichever direction ended, the raw connection with it — because the writer behind the
            // relayed port is waiting on that end for good, and so is a reader when it is the
            // socket that was lost.
            socket.Abort();

            // Both directions are awaited so neither still holds its rented buffer, or the socket,
            // when the socket is disposed.
            await Task.WhenAll(toPod, toCaller).ConfigureAwait(false);
        }
        finally
        {
            socket.Dispose();
        }

        // Empty when the pod reported nothing on the error channel.
        return said.ToString().Trim();
    }

    /// <summary>
    /// Reads the connection toward the pod and writes every buffer to it on the data channel,
    /// until the connection ends.
    /// </summary>
    private static async Task UpAsync(Stream connection, WebSocket socket, CancellationToken cancellationToken)
    {
        var buffer = System.Buffers.ArrayPool<byte>.Shared.Rent(TheBuffer + 1);

        try
        {
            // Written once: reads only ever fill from index 1, so the channel byte at index 0 is
            // never overwritten.
            buffer[0] = TheData;

            int read;

            while ((read = await connection.ReadAsync(buffer.AsMemory(1, TheBuffer),
                cancellationToken).ConfigureAwait(false)) > 0)
            {
                // read + 1 covers the channel byte in front; each read becomes one whole binary
                // message.
                await socket.SendAsync(buffer.AsMemory(0, read + 1), WebSocketMessageType.Binary, true,
                    cancellationToken).ConfigureAwait(false);
            }
        }
        catch(Exception exception) when(Gone(exception))
        {
            // One end of the tunnel is gone, which ends this direction.
        }
        finally
        {
            System.Buffers.ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    /// <summary>
    /// Reads everything the pod sends, forwards every byte of the data channel to the
    /// connection and gathers what the error channel had to say.
    /// </summary>
    private static async Task DownAsync(WebSocket socket, Stream connection, StringBuilder said,
        CancellationToken cancellationToken)
    {
        var buffer = System.Buffers.ArrayPool<byte>.Shared.Rent(TheBuffer);
        // Holds the channel last read, used as an index into portLeft, so it is only ever 0 or 1
        // once set.
        var open = -1;

        // The port bytes of a channel can be cut anywhere a message is, so the count of them
        // still to be swallowed is kept per channel rather than the position.
        var portLeft = new[] { ThePortBytes, ThePortBytes };

        try
        {
            // Null between messages; set from the first byte of a message and held across its
            // fragments until EndOfMessage.
            int? named = null;

            while (true)
            {
                // Only TheBuffer bytes are offered, the same as the rented minimum, since
                // ArrayPool may hand back a larger array.
                var received = await socket.ReceiveAsync(buffer.AsMemory(0, TheBuffer),
                    cancellationToken).ConfigureAwait(false);

                if (received.MessageType == WebSocketMessageType.Close)
                {
                    return;
                }

                var payload = buffer.AsMemory(0, received.Count);

                // The channel is the byte in front of the first fragment of a message.
                if (named is null && !payload.IsEmpty)
                {
                    // An empty first fragment leaves named null, so the channel byte is taken from
                    // the next non-empty fragment.
                    named = payload.Span[0];
                    payload = payload[1..];
                }

                // Only the data and error channels are read; any other is passed over.
                if (named is { } channel && channel is TheData or TheErrors)
                {
                    open = channel;

                    // The port bytes a channel opens with do not ride on.
                    var swallowed = Math.Min(portLeft[open], payload.Length);
                    // Once a channel's count reaches zero it stays zero, so later messages on it
                    // pass whole; for example a first message of 5 payload bytes forwards 3.
                    portLeft[open] -= swallowed;
                    payload = payload[swallowed..];

                    if (!payload.IsEmpty)
                    {
                        if (open == TheData)
                        {
                            // Flushed at once, so the caller never waits on bytes a buffered
                            // stream is holding back.
                            await connection.WriteAsync(payload, cancellationToken)
                                .ConfigureAwait(false);
                            await connection.FlushAsync(cancellationToken).ConfigureAwait(false);
                        }
                        else
                        {
                            // The words it had to say about the attempt.
                            said.Append(Encoding.UTF8.GetString(payload.Span));
                        }
                    }
                }

                // Reset only at message end, so a fragment in the middle of a message is never
                // mistaken for a new channel byte.
                if (received.EndOfMessage)
                {
                    named = null;
                }
            }
        }
        catch(Exception exception) when(Gone(exception))
        {
            // One end of the tunnel is gone, which ends this direction.
        }
        finally
        {
            System.Buffers.ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    /// <summary>
    /// Whether what was met is one end of the tunnel going away — a cancellation, a closed
    /// stream or a lost socket — rather than a fault.
    /// </summary>
    private static bool Gone(Exception exception) =>
        exception is OperationCanceledException or IOException or ObjectDisposedException
            or WebSocketException or SocketException;
}
