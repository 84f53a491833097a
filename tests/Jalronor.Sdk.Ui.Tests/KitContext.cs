using Bunit;
using Jalronor.Sdk.Ui.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Ui.Tests;

/// <summary>A bUnit context with the kit's services as a host adds them, and script calls answered loosely.</summary>
public abstract class KitContext : BunitContext
{
    protected KitContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddUi();
    }
}
