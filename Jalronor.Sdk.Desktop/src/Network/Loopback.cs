using System.Net;
using System.Net.Sockets;
using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Network;

/// <summary>Listens on ports of this machine's loopback address only.</summary>
public interface ILoopbackListeners
{
    /// <summary>Starts listening on <paramref name="port"/> (0: any free port), or says why it cannot.</summary>
    LoopbackListening Listen(int port);
}

/// <summary>A listener on a loopback port; disposing it stops it.</summary>
public interface ILoopbackListener : IAsyncDisposable
{
    /// <summary>The port listened on.</summary>
    int Port { get; }

    /// <summary>The next connection made to the port.</summary>
    Task<Stream> AcceptAsync(CancellationToken cancellationToken);
}

/// <summary>What starting to listen gave: the listener, or why not.</summary>
public sealed record LoopbackListening
{
    public ILoopbackListener? Listener { get; init; }

    public LoopbackRefusal? Refusal { get; init; }

    /// <summary>A success with the listener, or a failure whose error tells why.</summary>
    public required Result Outcome { get; init; }
}

/// <summary>Why a loopback port could not be listened on.</summary>
public enum LoopbackRefusal
{
    /// <summary>Something else listens on the port.</summary>
    AddressInUse,

    /// <summary>The system does not let the app listen on the port.</summary>
    PermissionDenied,

    /// <summary>Any other failure.</summary>
    Failed,
}

/// <summary>Loopback listeners over <see cref="TcpListener"/>.</summary>
public sealed class LoopbackListeners : ILoopbackListeners
{
    public LoopbackListening Listen(int port)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(port);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(port, IPEndPoint.MaxPort);
        var listener = new TcpListener(IPAddress.Loopback, port);
        try
        {
            listener.Start();
        }
        catch (SocketException failure)
        {
            listener.Dispose();
            var refusal = failure.SocketErrorCode switch
            {
                SocketError.AddressAlreadyInUse => LoopbackRefusal.AddressInUse,
                SocketError.AccessDenied => LoopbackRefusal.PermissionDenied,
                _ => LoopbackRefusal.Failed,
            };
            return new LoopbackListening
            {
                Refusal = refusal,
                Outcome = Result.Failure(new Error
                {
                    Code = "loopback." + refusal.ToString().ToLowerInvariant(),
                    Message = failure.Message,
                    Subjects = [port.ToString(System.Globalization.CultureInfo.InvariantCulture)],
                }),
            };
        }
        return new LoopbackListening { Listener = new Listener(listener), Outcome = Result.Success() };
    }

    sealed class Listener(TcpListener listener) : ILoopbackListener
    {
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public async Task<Stream> AcceptAsync(CancellationToken cancellationToken)
        {
            var client = await listener.AcceptTcpClientAsync(cancellationToken).ConfigureAwait(false);
            return client.GetStream();
        }

        public ValueTask DisposeAsync()
        {
            listener.Stop();
            listener.Dispose();
            return ValueTask.CompletedTask;
        }
    }
}
