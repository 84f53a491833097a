using System.Diagnostics;
using System.Reflection;

namespace ZenvoMex.Gateway.Tests;

/// <summary>The Kubernetes API stand-in, one process for every test, found by the program through KUBECONFIG.</summary>
public sealed class TheCluster : IAsyncLifetime
{
    public const string Context = "stand-in";

    private readonly string _folder = Directory.CreateTempSubdirectory("gateway-tests-").FullName;
    private Process? _server;

    public string Address { get; private set; } = "";

    public async Task InitializeAsync()
    {
        var dll = typeof(TheCluster).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(each => each.Key == "KubernetesApi").Value!;
        var kubeconfig = Path.Combine(_folder, "config");
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        foreach (var each in new[] { dll, "--port", "0", "--kubeconfig", kubeconfig }) start.ArgumentList.Add(each);
        _server = Process.Start(start)!;
        using var waiting = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        while (await _server.StandardOutput.ReadLineAsync(waiting.Token) is { } line)
        {
            if (!line.StartsWith("listening on ", StringComparison.Ordinal)) continue;
            Address = line["listening on ".Length..];
            break;
        }

        // What it says after that is read away, so its output never fills up and stops it.
        _ = _server.StandardOutput.BaseStream.CopyToAsync(Stream.Null);

        Assert.NotEmpty(Address);
        Environment.SetEnvironmentVariable("KUBECONFIG", kubeconfig);
    }

    /// <summary>Writes an object's status as its controller would: a merge patch of the status subresource under <paramref name="path"/>.</summary>
    public async Task SetStatusAsync(string path, string status)
    {
        using var client = new HttpClient { BaseAddress = new Uri(Address) };
        client.DefaultRequestHeaders.Authorization = new("Bearer", "stand-in-token");
        using var body = new StringContent("{\"status\":" + status + "}", System.Text.Encoding.UTF8, "application/merge-patch+json");
        (await client.PatchAsync(path + "/status", body)).EnsureSuccessStatusCode();
    }

    public async Task DisposeAsync()
    {
        _server!.Kill(entireProcessTree: true);
        await _server.WaitForExitAsync();
        _server.Dispose();
        Directory.Delete(_folder, recursive: true);
    }
}

[CollectionDefinition(nameof(TheCluster))]
public sealed class TheClusterCollection : ICollectionFixture<TheCluster>;
