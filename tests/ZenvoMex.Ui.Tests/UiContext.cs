using Bunit;
using Jalronor.Sdk.Application.Dispatching;
using Microsoft.Extensions.DependencyInjection;
using ZenvoMex.Ui.DependencyInjection;

namespace ZenvoMex.Ui.Tests;

/// <summary>A bUnit context with the UI's services as the program adds them, and script calls answered loosely.</summary>
public abstract class UiContext : BunitContext
{
    protected UiContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddScoped<IDispatcher, Dispatcher>();
        Services.AddTelnerixUi();
    }

    protected IDispatcher Dispatcher => Services.GetRequiredService<IDispatcher>();
}
