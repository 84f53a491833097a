using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace Jalronor.Sdk.ApiClient.Tests;

/// <summary>The account API's stand-in (stubs/JalronorApi), started as a process on a free loopback port.</summary>
sealed class AccountApi : IDisposable
{
    readonly Process _process;

    AccountApi(Process process, Uri address) => (_process, Address) = (process, address);

    public Uri Address { get; }

    public static async Task<AccountApi> StartAsync()
    {
        // Binding to port 0 lets the system choose a free port. The listener is stopped at once so
        // the child process can bind that port itself.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var program = typeof(AccountApi).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .Single(attribute => attribute.Key == "JalronorApi").Value!;
        var process = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { program, "--port", $"{port}" } })!;
        var api = new AccountApi(process, new Uri($"http://127.0.0.1:{port}/"));
        // Retries every 100 ms while connections are refused, but only until about 20 seconds have
        // passed and only while the process is alive. Any other failure, or a refusal past those
        // limits, disposes the process and rethrows.
        for (var waited = 0; ; waited += 100)
        {
            try
            {
                using var client = new TcpClient();
                await client.ConnectAsync(IPAddress.Loopback, port);
                return api;
            }
            catch (SocketException) when (waited < 20_000 && !process.HasExited)
            {
                await Task.Delay(100);
            }
            catch
            {
                api.Dispose();
                throw;
            }
        }
    }

    public void Dispose()
    {
        if (!_process.HasExited)
            _process.Kill();
        _process.WaitForExit();
        _process.Dispose();
    }
}
