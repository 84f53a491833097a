// Stands in for the kubelet behind a Kubernetes API server: pod logs (text per container from
// cluster.json), exec over WebSocket v4.channel.k8s.io (running the command in a local shell
// session) and port-forward over the same protocol (to local TCP ports that cluster.json maps the
// pod ports to, where this process itself answers with an echo or a plain HTTP page).
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Channels;

namespace KubernetesApi;

public sealed class Pods(Store store, JsonNode data)
{
    private const string Protocol = "v4.channel.k8s.io";
    private static readonly Kind ThePods = Store.Builtins.First(kind => kind.Plural == "pods");
    private readonly Dictionary<string, int> _forwards = [];

    /// <summary>Opens the local ports the data file maps pod ports to, each answering as it says.</summary>
    public Task ListenAsync()
    {
        foreach (var forward in data["forwards"]?.AsArray() ?? [])
        {
            var listener = new TcpListener(IPAddress.Loopback, (int?)forward!["local"] ?? 0);
            listener.Start();
            var http = (string?)forward["answer"] == "http";
            var pod = (string)forward["pod"]!;
            var port = (int)forward["port"]!;
            _forwards[pod + ":" + port] = ((IPEndPoint)listener.LocalEndpoint).Port;
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync();
                    }
                    catch (SocketException)
                    {
                        // One connection was declined, not the port; the next one gets its chance.
                        continue;
                    }
                    _ = Task.Run(async () =>
                    {
                        using (client)
                        {
                            var stream = client.GetStream();
                            if (!http)
                            {
                                await stream.CopyToAsync(stream);
                                return;
                            }

                            var reader = new StreamReader(stream);
                            while (await reader.ReadLineAsync() is { Length: > 0 })
                            {
                            }

                            var body = $"hello from {pod} port {port}\n";
                            await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}"));
                        }
                    });
                }
            });
        }

        return Task.CompletedTask;
    }

    /// <summary>The pod and the container asked for, or null once the refusal is written.</summary>
    private async Task<(JsonObject Pod, string Container)?> ContainerAsync(HttpContext context, string space, string name)
    {
        if (store.Get(ThePods, space, name) is not { } pod)
        {
            await Api.StatusAsync(context, 404, "NotFound", $"pods \"{name}\" not found", new JsonObject { ["name"] = name, ["kind"] = "pods" });
            return null;
        }

        var names = pod["spec"]?["containers"]?.AsArray().Select(each => (string)each!["name"]!).ToList() ?? [];
        var container = (string?)context.Request.Query["container"] ?? (names.Count == 1 ? names[0] : null);
        if (container is null)
        {
            await Api.StatusAsync(context, 400, "BadRequest", $"a container name must be specified for pod {name}, choose one of: [{string.Join(' ', names)}]");
            return null;
        }

        if (!names.Contains(container))
        {
            await Api.StatusAsync(context, 400, "BadRequest", $"container {container} is not valid for pod {name}");
            return null;
        }

        return (pod, container);
    }

    public async Task LogAsync(HttpContext context, string space, string name)
    {
        if (await ContainerAsync(context, space, name) is not var (pod, container)) return;
        // Of the log options only container, previous, tailLines, timestamps and follow are read.
        // Options such as sinceSeconds, sinceTime and limitBytes are ignored here, unlike the
        // kubelet, which applies them.
        var query = context.Request.Query;
        var previous = query["previous"] is ["true"];
        var state = pod["status"]?["containerStatuses"]?.AsArray().FirstOrDefault(each => (string?)each!["name"] == container);
        var lines = data[previous ? "previousLogs" : "logs"]?[$"{space}/{name}/{container}"]?.AsArray().Select(line => (string)line!).ToList();
        if (previous && lines is null)
        {
            await Api.StatusAsync(context, 400, "BadRequest", $"previous terminated container \"{container}\" in pod \"{name}\" not found");
            return;
        }

        if (!previous && (string?)state?["state"]?["waiting"]?["reason"] is { } waiting && waiting != "CrashLoopBackOff")
        {
            await Api.StatusAsync(context, 400, "BadRequest", $"container \"{container}\" in pod \"{name}\" is waiting to start: {waiting}");
            return;
        }

        lines ??= [];
        var started = DateTimeOffset.TryParse((string?)(previous ? state?["lastState"]?["terminated"]?["startedAt"] : state?["state"]?["running"]?["startedAt"])
            ?? (string?)pod["metadata"]!["creationTimestamp"], out var at) ? at : DateTimeOffset.UtcNow;
        var from = int.TryParse(query["tailLines"], out var tail) ? Math.Max(0, lines.Count - tail) : 0;
        context.Response.ContentType = "text/plain";
        for (var index = from; index < lines.Count; index++)
        {
            // Timestamps are made up, one second apart from the container's start, rather than the
            // times each line was written as the kubelet reports them.
            var stamp = query["timestamps"] is ["true"] ? started.AddSeconds(index).UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffffff00Z") + " " : "";
            await context.Response.WriteAsync(stamp + lines[index] + "\n");
        }

        await context.Response.Body.FlushAsync();
        // Following keeps the stream open while the pod lives, as a container that says nothing more.
        while (query["follow"] is ["true"] && !previous && !context.RequestAborted.IsCancellationRequested && store.Get(ThePods, space, name) is not null)
        {
            await Task.Delay(1000, context.RequestAborted).ContinueWith(_ => { });
        }
    }

    /// <summary>Runs the command locally for the session: stdin on channel 0, stdout 1, stderr 2, the outcome as a Status on 3, resizes on 4.</summary>
    public async Task ExecAsync(HttpContext context, string space, string name)
    {
        if (await ContainerAsync(context, space, name) is not var (_, _)) return;
        if (!context.WebSockets.IsWebSocketRequest)
        {
            await Api.StatusAsync(context, 400, "BadRequest", "Upgrade request required");
            return;
        }

        // The stdin, stdout and stderr query flags are not read, so stdout and stderr are always
        // carried, whereas the kubelet opens only the streams asked for.
        var query = context.Request.Query;
        var command = query["command"].Select(each => each!).ToArray();
        var tty = query["tty"] is ["1" or "true"];
        using var socket = await context.WebSockets.AcceptWebSocketAsync(context.WebSockets.WebSocketRequestedProtocols.FirstOrDefault(each => each == Protocol));
        var sending = new SemaphoreSlim(1);
        async Task SendAsync(byte channel, ReadOnlyMemory<byte> bytes)
        {
            await sending.WaitAsync();
            try
            {
                if (socket.State == WebSocketState.Open) await socket.SendAsync((byte[])[channel, .. bytes.Span], WebSocketMessageType.Binary, true, default);
            }
            catch (Exception failure) when (failure is WebSocketException or IOException)
            {
            }
            finally
            {
                sending.Release();
            }
        }

        var received = Channel.CreateUnbounded<byte[]>();
        var receiving = ReceiveAsync(socket, received.Writer);
        if (command.Length == 0 || Located(command[0]) is null)
        {
            await SendAsync(3, Encoding.UTF8.GetBytes(new JsonObject { ["metadata"] = new JsonObject(), ["status"] = "Failure", ["message"] = $"OCI runtime exec failed: exec failed: unable to start container process: exec: \"{command.FirstOrDefault()}\": executable file not found in $PATH: unknown" }.ToJsonString()));
            await CloseAsync(socket);
            return;
        }

        // The first resize, sent before any output is awaited, sizes the terminal the command starts in.
        var size = "";
        using (var first = new CancellationTokenSource(TimeSpan.FromMilliseconds(300)))
        {
            try
            {
                if (await received.Reader.WaitToReadAsync(first.Token) && received.Reader.TryPeek(out var message) && message is [4, ..])
                {
                    received.Reader.TryRead(out _);
                    var said = JsonNode.Parse(message.AsSpan(1).ToArray());
                    size = $"stty cols {(int?)said?["Width"] ?? 80} rows {(int?)said?["Height"] ?? 24} 2>/dev/null; ";
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        // The command runs on this machine, in the temporary folder, with this process's
        // environment plus TERM and SHELL, not inside the pod's container. Its files, users and
        // programs are therefore the host's.
        var start = new ProcessStartInfo { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Path.GetTempPath() };
        start.Environment["TERM"] = "xterm-256color";
        start.Environment["SHELL"] = "/bin/sh";
        // Without script on the PATH, a tty request gets plain pipes instead of a terminal, where
        // the kubelet would give one.
        if (tty && Located("script") is not null)
        {
            // script gives the command a terminal of its own, as a container's tty would.
            start.FileName = "script";
            foreach (var each in new[] { "-qfec", size + "exec " + string.Join(' ', command.Select(Quoted)), "/dev/null" }) start.ArgumentList.Add(each);
        }
        else
        {
            start.FileName = command[0];
            foreach (var each in command[1..]) start.ArgumentList.Add(each);
        }

        using var process = Process.Start(start)!;
        async Task PumpAsync(Stream from, byte channel)
        {
            var buffer = new byte[8192];
            int read;
            while ((read = await from.ReadAsync(buffer)) > 0) await SendAsync(channel, buffer.AsMemory(0, read));
        }

        var output = PumpAsync(process.StandardOutput.BaseStream, 1);
        var errors = PumpAsync(process.StandardError.BaseStream, 2);
        var input = Task.Run(async () =>
        {
            await foreach (var message in received.Reader.ReadAllAsync())
            {
                if (message is [4, ..] && tty && !process.HasExited) Resize(process, message);
                if (message is not [0, ..] || process.HasExited) continue;
                try
                {
                    await process.StandardInput.BaseStream.WriteAsync(message.AsMemory(1));
                    await process.StandardInput.BaseStream.FlushAsync();
                    if (!tty && message.AsSpan(1).Contains((byte)4)) process.StandardInput.Close();
                }
                catch (Exception failure) when (failure is IOException or ObjectDisposedException or InvalidOperationException)
                {
                }
            }
        });

        // The session ends when the command exits, or when the client goes away (then the command is stopped).
        if (await Task.WhenAny(process.WaitForExitAsync(), receiving) == receiving && !process.HasExited) process.Kill(entireProcessTree: true);
        await process.WaitForExitAsync();
        await Task.WhenAll(output, errors);
        var status = process.ExitCode == 0
            ? new JsonObject { ["metadata"] = new JsonObject(), ["status"] = "Success" }
            : new JsonObject
            {
                ["metadata"] = new JsonObject(), ["status"] = "Failure",
                ["message"] = $"command terminated with non-zero exit code: error executing command [{string.Join(' ', command)}], exit code {process.ExitCode}",
                ["reason"] = "NonZeroExitCode",
                ["details"] = new JsonObject { ["causes"] = new JsonArray(new JsonObject { ["reason"] = "ExitCode", ["message"] = process.ExitCode.ToString() }) },
            };
        await SendAsync(3, Encoding.UTF8.GetBytes(status.ToJsonString()));
        await CloseAsync(socket);
        received.Writer.TryComplete();
        await Task.WhenAny(input, Task.Delay(2000));
    }

    /// <summary>Carries one connection to the local port the pod port is mapped to: data on channel 0, errors on 1, each opening with the port.</summary>
    public async Task ForwardAsync(HttpContext context, string space, string name)
    {
        if (store.Get(ThePods, space, name) is not { } pod)
        {
            await Api.StatusAsync(context, 404, "NotFound", $"pods \"{name}\" not found", new JsonObject { ["name"] = name, ["kind"] = "pods" });
            return;
        }

        // Only the first of the requested ports is forwarded. The kubelet forwards each listed
        // port on its own pair of channels: 0 and 1 for the first, 2 and 3 for the second, and so
        // on.
        if (!context.WebSockets.IsWebSocketRequest || !int.TryParse(context.Request.Query["ports"].FirstOrDefault()?.Split(',')[0], out var port))
        {
            await Api.StatusAsync(context, 400, "BadRequest", "a WebSocket upgrade and one port are required");
            return;
        }

        using var socket = await context.WebSockets.AcceptWebSocketAsync(context.WebSockets.WebSocketRequestedProtocols.FirstOrDefault(each => each == Protocol));
        byte[] prefix = [(byte)(port & 0xff), (byte)(port >> 8)];
        await socket.SendAsync((byte[])[0, .. prefix], WebSocketMessageType.Binary, true, default);
        await socket.SendAsync((byte[])[1, .. prefix], WebSocketMessageType.Binary, true, default);
        using var connection = new TcpClient();
        try
        {
            // A pod port reaches anything only if the data file maps it to a local listener. Any
            // other port is refused as if nothing listened in the pod.
            await connection.ConnectAsync(IPAddress.Loopback, _forwards.TryGetValue($"{space}/{name}:{port}", out var local) ? local : throw new SocketException((int)SocketError.ConnectionRefused));
        }
        catch (SocketException)
        {
            var said = $"error forwarding port {port} to pod {pod["metadata"]!["uid"]}, uid : failed to connect to localhost:{port} inside namespace \"{space}\": connection refused";
            await socket.SendAsync((byte[])[1, .. Encoding.UTF8.GetBytes(said)], WebSocketMessageType.Binary, true, default);
            await CloseAsync(socket);
            return;
        }

        var stream = connection.GetStream();
        var down = Task.Run(async () =>
        {
            var buffer = new byte[8193];
            int read;
            while ((read = await stream.ReadAsync(buffer.AsMemory(1))) > 0) await socket.SendAsync(buffer.AsMemory(0, read + 1), WebSocketMessageType.Binary, true, default);
        });
        var messages = Channel.CreateUnbounded<byte[]>();
        var up = Task.Run(async () =>
        {
            await foreach (var message in messages.Reader.ReadAllAsync())
                if (message is [0, ..]) await stream.WriteAsync(message.AsMemory(1));
            connection.Client.Shutdown(SocketShutdown.Send);
        });
        var receiving = ReceiveAsync(socket, messages.Writer);
        try
        {
            await Task.WhenAny(down, receiving);
        }
        catch (Exception failure) when (failure is IOException or SocketException or WebSocketException)
        {
        }

        await CloseAsync(socket);
    }

    /// <summary>Reads whole messages into the channel until the client closes.</summary>
    private static async Task ReceiveAsync(WebSocket socket, ChannelWriter<byte[]> into)
    {
        var buffer = new byte[16384];
        var message = new MemoryStream();
        try
        {
            while (true)
            {
                var received = await socket.ReceiveAsync(buffer, default);
                if (received.MessageType == WebSocketMessageType.Close) break;
                message.Write(buffer, 0, received.Count);
                if (!received.EndOfMessage) continue;
                into.TryWrite(message.ToArray());
                message.SetLength(0);
            }
        }
        catch (Exception failure) when (failure is WebSocketException or IOException or OperationCanceledException)
        {
        }
        finally
        {
            into.TryComplete();
        }
    }

    private static async Task CloseAsync(WebSocket socket)
    {
        try
        {
            if (socket.State is WebSocketState.Open or WebSocketState.CloseReceived)
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, new CancellationTokenSource(TimeSpan.FromSeconds(2)).Token);
        }
        catch (Exception failure) when (failure is WebSocketException or IOException or OperationCanceledException or InvalidOperationException)
        {
        }
    }

    /// <summary>Sizes the terminal script gave the command (the tty of script's child) as a later resize says; the kernel tells the command (SIGWINCH).</summary>
    private static void Resize(Process script, byte[] message)
    {
        try
        {
            var said = JsonNode.Parse(message.AsSpan(1).ToArray());
            // The terminal is found through /proc, so on systems without it the read fails, the
            // exception is caught and the resize is dropped.
            var children = File.ReadAllText($"/proc/{script.Id}/task/{script.Id}/children").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (children.Length == 0 || new FileInfo($"/proc/{children[0]}/fd/0").LinkTarget is not { } terminal) return;
            using var stty = Process.Start("stty", ["-F", terminal, "cols", $"{(int?)said?["Width"] ?? 80}", "rows", $"{(int?)said?["Height"] ?? 24}"]);
            stty.WaitForExit();
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException or System.Text.Json.JsonException or System.ComponentModel.Win32Exception)
        {
        }
    }

    private static string? Located(string program) =>
        program.Contains('/') ? (File.Exists(program) ? program : null)
        : (Environment.GetEnvironmentVariable("PATH") ?? "").Split(':').Select(folder => Path.Combine(folder, program)).FirstOrDefault(File.Exists);

    private static string Quoted(string word) => "'" + word.Replace("'", "'\\''") + "'";
}
