using System.Reflection;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.DependencyInjection;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Application.DependencyInjection;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Infrastructure.DependencyInjection;

namespace ZenvoMex.Gateway.Tests;

/// <summary>The application and its gateway joined as the program joins them, in a scope of their own (one window).</summary>
internal sealed class TheProgram : IAsyncDisposable
{
    private readonly string _folder;
    private readonly bool _ownsTheFolder;
    private readonly ServiceProvider _provider;
    private readonly AsyncServiceScope _scope;

    /// <summary>The program with no context open yet.</summary>
    internal TheProgram() : this(null, null)
    {
    }

    private TheProgram(string? folder, IFileDialogs? files)
    {
        _ownsTheFolder = folder is null;
        _folder = folder ?? Directory.CreateTempSubdirectory("gateway-app-").FullName;
        var services = new ServiceCollection();
        // The host's part: the folder the app keeps its files in, its dialogs and its lifetime.
        services.AddSingleton<IAppDataFolder>(new AppData(_folder));
        services.AddSingleton(files ?? DispatchProxy.Create<IFileDialogs, HostOnly>());
        services.AddSingleton<IDesktopLifetime>(new Lifetime());
        services.AddZenmeViapplication();
        services.AddTelnerixInfrastructure();
        _provider = services.BuildServiceProvider();
        _scope = _provider.CreateAsyncScope();
    }

    public IDispatcher Dispatcher => _scope.ServiceProvider.GetRequiredService<IDispatcher>();

    /// <summary>Another window of the same program: a scope of its own over the same services.</summary>
    public AsyncServiceScope NewWindow() => _provider.CreateAsyncScope();

    /// <summary>The program with the stand-in's context open, as a window opens it; over an app-data folder the test keeps, and the file dialogs it answers, when given.</summary>
    public static async Task<TheProgram> ConnectedAsync(string? folder = null, IFileDialogs? files = null)
    {
        var program = new TheProgram(folder, files);
        var attempt = await program.Dispatcher.SendAsync(new ConnectToCluster { Context = TheCluster.Context });
        Assert.True(attempt.IsReached, attempt.Refusal?.Detail);
        program.Connection = attempt.Reached!;
        return program;
    }

    public ClusterConnection Connection { get; private set; } = null!;

    public async ValueTask DisposeAsync()
    {
        await _scope.DisposeAsync();
        await _provider.DisposeAsync();
        if (_ownsTheFolder) Directory.Delete(_folder, recursive: true);
    }

    private sealed record AppData(string Path) : IAppDataFolder;

    /// <summary>A part only the desktop host has; no test calls it.</summary>
    public class HostOnly : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) => throw new NotSupportedException();
    }

    /// <summary>The app's lifetime as a test sees it: a guard is taken and never asked.</summary>
    private sealed class Lifetime : IDesktopLifetime
    {
        public void Quit() => throw new NotSupportedException();

        public Task<bool> RequestCloseAsync(CancellationToken cancellationToken) => throw new NotSupportedException();

        public IDisposable AddCloseGuard(Func<CancellationToken, Task<bool>> canClose) => new CancellationTokenSource();
    }
}
