using Bunit;
using Jalronor.Sdk.Application.Dispatching;
using Microsoft.Extensions.DependencyInjection;
using ZenvoMex.Ui.DependencyInjection;

namespace ZenvoMex.Ui.Tests;

/// <summary>A bUnit context with the UI's services as the program adds them, and script calls answered loosely.</summary>
public abstract class UiContext : BunitContext, IAsyncLifetime, IDisposable
{
    bool _disposedAsync;

    protected UiContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddScoped<IDispatcher, Dispatcher>();
        Services.AddTelnerixUi();
    }

    protected IDispatcher Dispatcher => Services.GetRequiredService<IDispatcher>();

    Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;

    // Disposed asynchronously, so services that only dispose asynchronously (port forwards,
    // terminals) are let go of; the runner's Dispose that follows then has nothing left to do.
    async Task IAsyncLifetime.DisposeAsync()
    {
        await DisposeAsync();
        _disposedAsync = true;
    }

    void IDisposable.Dispose()
    {
        if (!_disposedAsync) Dispose();
    }
}
