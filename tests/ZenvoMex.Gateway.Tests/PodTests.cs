/*
 * Follows a pod's log with timestamps until the pod is deleted, then reads the previous run's log
 * of another pod to its end. Runs a shell in a container, typing into it and reading its output
 * until it exits, once checking the exit code and once checking the size the shell sees before and
 * after a resize. Forwards a service's port and sends bytes through it and back.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using ZenvoMex.Application.Forwarding;
using ZenvoMex.Application.Logs;
using ZenvoMex.Application.Resources;
using ZenvoMex.Application.Terminals;
using ZenvoMex.Contracts.Forwarding;
using ZenvoMex.Contracts.Logs;
using ZenvoMex.Contracts.Terminals;

namespace ZenvoMex.Gateway.Tests;

/// <summary>A pod's logs, a shell in one of its containers, and a port forwarded to it.</summary>
[Collection(nameof(TheCluster))]
public sealed class PodTests
{
    private const string Context = TheCluster.Context;

    [Fact]
    public async Task ALogIsFollowedWithItsTimesUntilThePodGoesAndThePreviousContainersLogEnds()
    {
        await using var program = await TheProgram.ConnectedAsync();
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        // Timestamps = true makes each line carry the time At that is compared below.
        var follow = new FollowPodLog { Context = Context, Namespace = "shop", Pod = "web-6d8f7c9b5-q7m4t", Container = "web", Timestamps = true };
        await using var followed = program.Dispatcher.Stream(follow, stop.Token).GetAsyncEnumerator(stop.Token);
        var lines = new List<LogLine>();
        while (lines.Count < 4 && await followed.MoveNextAsync()) lines.Add(Assert.IsType<LogLine>(followed.Current));
        Assert.Equal(["starting web 1.4.2", "listening on :8080", "GET /healthz 200 0ms", "GET /cart 200 8ms"], lines.Select(line => line.Text));
        // The first two lines are exactly one second apart.
        Assert.Equal(TimeSpan.FromSeconds(1), lines[1].At - lines[0].At);

        // Followed, the log stays open after its last line until the pod is gone.
        var next = followed.MoveNextAsync().AsTask();
        // WhenAny returns the delay after half a second when no item came, so a result other than
        // next shows the log is still open.
        Assert.NotSame(next, await Task.WhenAny(next, Task.Delay(500)));
        await program.Dispatcher.SendAsync(new DeleteResource { Context = Context, Kind = "Pods", Namespace = "shop", Name = follow.Pod });
        // Deleting the pod completes the pending move, and the item it yields is LogEnded.
        Assert.True(await next);
        Assert.IsType<LogEnded>(followed.Current);

        // The with expression keeps context and namespace from follow; the log of a past run has
        // an end, so ToListAsync completes by itself.
        var previous = await program.Dispatcher.Stream(follow with { Pod = "api-7f9d8c6b4-h5j2n", Container = "api", Previous = true, Timestamps = false }, stop.Token).ToListAsync(stop.Token);
        Assert.Equal("panic: missing DATABASE_URL", Assert.IsType<LogLine>(previous[2]).Text);
        // The last item is always LogEnded, after the log's lines.
        Assert.IsType<LogEnded>(previous[^1]);
    }

    [Fact]
    public async Task AShellInAContainerRunsWhatIsTypedAndEndsWithItsExitCode()
    {
        await using var program = await TheProgram.ConnectedAsync();
        var started = await program.Dispatcher.SendAsync(new StartPodTerminal { Context = Context, Namespace = "shop", Pod = "db-0", Container = "postgres", Size = new TerminalSize { Columns = 80, Rows = 24 } });
        Assert.Null(started.Refusal);
        // The typed text holds $((6*7)), not 42, so answer-42 can only appear if a shell ran the
        // line; exit 3 then ends the shell.
        await program.Dispatcher.SendAsync(new TypeIntoPodTerminal { Terminal = started.Terminal!.Value, Text = "echo answer-$((6*7)); exit 3\n" });

        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        var output = new StringBuilder();
        PodTerminalEnded? ended = null;
        // The stream ends when the shell exits.
        await foreach (var each in program.Dispatcher.Stream(new ReadPodTerminal { Terminal = started.Terminal.Value }, stop.Token))
        {
            // Any item that is not output is cast to PodTerminalEnded, and a different kind would
            // throw InvalidCastException.
            if (each is PodTerminalOutput chunk) output.Append(Encoding.UTF8.GetString(chunk.Bytes));
            else ended = (PodTerminalEnded)each;
        }

        Assert.Contains("answer-42", output.ToString());
        // If no end was read, ended is null and the comparison with 3 fails.
        Assert.Equal(3, ended?.ExitCode);
    }

    [Fact]
    public async Task AResizedTerminalIsTheSizeTheShellSees()
    {
        await using var program = await TheProgram.ConnectedAsync();
        var started = await program.Dispatcher.SendAsync(new StartPodTerminal { Context = Context, Namespace = "shop", Pod = "db-0", Container = "postgres", Size = new TerminalSize { Columns = 80, Rows = 24 } });
        var terminal = started.Terminal!.Value;
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        await using var read = program.Dispatcher.Stream(new ReadPodTerminal { Terminal = terminal }, stop.Token).GetAsyncEnumerator(stop.Token);
        var output = new StringBuilder();

        await program.Dispatcher.SendAsync(new TypeIntoPodTerminal { Terminal = terminal, Text = "stty size\n" });
        while (!output.ToString().Contains("24 80") && await read.MoveNextAsync()) output.Append(read.Current is PodTerminalOutput chunk ? Encoding.UTF8.GetString(chunk.Bytes) : "");
        // The resize is sent only after the first size was seen, so that reading cannot be of the
        // new size.
        await program.Dispatcher.SendAsync(new ResizePodTerminal { Terminal = terminal, Size = new TerminalSize { Columns = 120, Rows = 40 } });
        // exit on the same line ends the shell, which ends the stream the next loop reads.
        await program.Dispatcher.SendAsync(new TypeIntoPodTerminal { Terminal = terminal, Text = "stty size; exit\n" });
        while (await read.MoveNextAsync()) output.Append(read.Current is PodTerminalOutput chunk ? Encoding.UTF8.GetString(chunk.Bytes) : "");

        // 40 rows and 120 columns, printed after the resize.
        Assert.Contains("40 120", output.ToString());
    }

    [Fact]
    public async Task AForwardedServicePortCarriesBytesToThePodAndBack()
    {
        await using var program = await TheProgram.ConnectedAsync();
        // The forward targets the service db rather than a pod, with the local port left to be
        // chosen.
        var started = await program.Dispatcher.SendAsync(new StartPortForward { Context = Context, Kind = ForwardTargetKind.Service, Namespace = "shop", Name = "db", RemotePort = 5432, LocalPort = 0 });
        Assert.Null(started.Refusal);

        using var client = new TcpClient();
        await client.ConnectAsync(IPAddress.Loopback, started.Forward!.LocalPort);
        var stream = client.GetStream();
        // The message is 23 bytes long, the same size as the buffer below.
        await stream.WriteAsync("ping through the tunnel"u8.ToArray());
        var back = new byte[23];
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        // ReadExactlyAsync waits until all 23 bytes have come back and throws if the stream ends
        // first; the token bounds the wait at 20 seconds.
        await stream.ReadExactlyAsync(back, stop.Token);
        // The bytes come back unchanged.
        Assert.Equal("ping through the tunnel", Encoding.ASCII.GetString(back));
        await program.Dispatcher.SendAsync(new StopPortForward { Forward = started.Forward.Id });
    }
}
