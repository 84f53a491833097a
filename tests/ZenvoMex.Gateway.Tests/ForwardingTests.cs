/*
 * Follows the list of forwards that WatchPortForwards streams. Every NextAsync call takes the next
 * snapshot, and the first test expects one snapshot for each step it takes: empty at first, one
 * forward once it is started, the connection count rising and falling as a client connects and
 * disconnects, and empty again after the stop. A listener holding a loopback port makes that port
 * busy for a second start. The second test starts a forward through a second window's dispatcher
 * and checks the first window does not list it and that closing the second window closes its port.
 */
using System.Net;
using System.Net.Sockets;
using Jalronor.Sdk.Application.Dispatching;
using Microsoft.Extensions.DependencyInjection;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Application.Forwarding;
using ZenvoMex.Contracts.Forwarding;

namespace ZenvoMex.Gateway.Tests;

/// <summary>The forwards the status bar lists, and a local port that is taken.</summary>
[Collection(nameof(TheCluster))]
public sealed class ForwardingTests
{
    private const string Context = TheCluster.Context;

    [Fact]
    public async Task TheWatchedForwardsShowAStartedForwardAndItsConnectionsUntilItIsStoppedAndATakenLocalPortIsRefused()
    {
        await using var program = await TheProgram.ConnectedAsync();
        // Twenty seconds bounds every wait on the stream, so a snapshot that never comes cancels
        // the enumeration instead of hanging the test.
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        await using var watched = program.Dispatcher.Stream(new WatchPortForwards(), stop.Token).GetAsyncEnumerator(stop.Token);
        Assert.Empty((await NextAsync()).Forwards);

        // LocalPort 0 leaves the port to be chosen; the one actually used is read back from
        // started.Forward.LocalPort.
        var web = new StartPortForward { Context = Context, Kind = ForwardTargetKind.Pod, Namespace = "shop", Name = "web-6d8f7c9b5-x2k9p", RemotePort = 8080, LocalPort = 0 };
        var started = await program.Dispatcher.SendAsync(web);
        Assert.Null(started.Refusal);
        var shown = Assert.Single((await NextAsync()).Forwards);
        Assert.Equal((started.Forward!.Id, "web-6d8f7c9b5-x2k9p", 8080, started.Forward.LocalPort), (shown.Id, shown.Name, shown.RemotePort, shown.LocalPort));

        using (var client = new TcpClient())
        {
            // Once the connection is made, the next snapshot shows the forward with one
            // connection.
            await client.ConnectAsync(IPAddress.Loopback, started.Forward.LocalPort, stop.Token);
            Assert.Equal(1, Assert.Single((await NextAsync()).Forwards).Connections);
        }
        // Leaving the using block disposes the client, closing its connection, so the next
        // snapshot is back at 0.
        Assert.Equal(0, Assert.Single((await NextAsync()).Forwards).Connections);

        // Binding port 0 takes a free loopback port, held until the listener is disposed at the
        // end of the test.
        using var taken = new TcpListener(IPAddress.Loopback, 0);
        taken.Start();
        // The same forward as before with only the local port changed, to the one the listener
        // holds.
        var refused = await program.Dispatcher.SendAsync(web with { LocalPort = ((IPEndPoint)taken.LocalEndpoint).Port });
        Assert.Equal(PortForwardRefusalKind.LocalPortInUse, refused.Refusal?.Kind);

        await program.Dispatcher.SendAsync(new StopPortForward { Forward = started.Forward.Id });
        Assert.Empty((await NextAsync()).Forwards);

        // MoveNextAsync returning false means the stream ended; throwing turns that into a clear
        // failure instead of reading a stale Current.
        async Task<WatchedPortForwards> NextAsync() => await watched.MoveNextAsync() ? watched.Current : throw new InvalidOperationException("the watch ended");
    }

    [Fact]
    public async Task AForwardBelongsToTheWindowThatStartedItAndEndsWhenThatWindowCloses()
    {
        await using var program = await TheProgram.ConnectedAsync();
        var window = program.NewWindow();
        // The dispatcher comes from the new window's own services, so everything sent through it
        // belongs to that window.
        var other = window.ServiceProvider.GetRequiredService<IDispatcher>();
        // The new window connects to the context itself before it can start a forward there.
        Assert.True((await other.SendAsync(new ConnectToCluster { Context = Context })).IsReached);
        var started = await other.SendAsync(new StartPortForward { Context = Context, Kind = ForwardTargetKind.Pod, Namespace = "shop", Name = "db-0", RemotePort = 5432, LocalPort = 0 });
        Assert.Null(started.Refusal);
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        await using var watched = program.Dispatcher.Stream(new WatchPortForwards(), stop.Token).GetAsyncEnumerator(stop.Token);
        Assert.True(await watched.MoveNextAsync());
        // The first window's first snapshot is empty even though the second window's forward is
        // running.
        Assert.Empty(watched.Current.Forwards);

        await window.DisposeAsync();
        using var client = new TcpClient();
        // With its window disposed the forward no longer listens, so connecting to its port fails
        // with a SocketException.
        await Assert.ThrowsAsync<SocketException>(() => client.ConnectAsync(IPAddress.Loopback, started.Forward!.LocalPort));
    }
}
