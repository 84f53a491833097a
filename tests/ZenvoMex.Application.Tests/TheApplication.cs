/*
 * Builds the same service registrations the program uses into one container, with an app-data
 * folder pointed at a new temporary directory. One async scope lives as long as the object.
 * Services and Dispatcher both resolve from that scope, so scoped state is shared across every
 * call in a test. DisposeAsync releases the scope, then the provider, and deletes the folder last,
 * once the services that used it are gone.
 */
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.DependencyInjection;
using ZenvoMex.Application.DependencyInjection;
using ZenvoMex.Infrastructure.DependencyInjection;

namespace ZenvoMex.Application.Tests;

/// <summary>The application joined as the program joins it, over app data in a folder of its own.</summary>
internal sealed class TheApplication : IAsyncDisposable
{
    private readonly ServiceProvider _provider;
    private readonly AsyncServiceScope _scope;

    public TheApplication()
    {
        // Each instance gets its own folder, so stored state never leaks between tests.
        Folder = Directory.CreateTempSubdirectory("application-tests-").FullName;
        var services = new ServiceCollection();
        services.AddLogging();
        // The app-data folder is registered ahead of the application and infrastructure
        // registrations.
        services.AddSingleton<IAppDataFolder>(new AppData(Folder));
        services.AddZenmeViapplication();
        services.AddTelnerixInfrastructure();
        _provider = services.BuildServiceProvider();
        _scope = _provider.CreateAsyncScope();
    }

    public string Folder { get; }

    /// <summary>
    /// Services come from the held scope, not the root provider, so scoped services resolve too.
    /// </summary>
    public IServiceProvider Services => _scope.ServiceProvider;

    public IDispatcher Dispatcher => Services.GetRequiredService<IDispatcher>();

    public async ValueTask DisposeAsync()
    {
        // The scope is disposed before the provider that created it.
        await _scope.DisposeAsync();
        await _provider.DisposeAsync();
        // Recursive delete removes whatever files the test's services wrote.
        Directory.Delete(Folder, recursive: true);
    }

    private sealed record AppData(string Path) : IAppDataFolder;
}
