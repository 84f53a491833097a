using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Tests;

/// <summary>One start of the desktop's services over an app folder that outlives it, as the next start finds it.</summary>
internal static class Desktop
{
    public static string NewFolder() => Directory.CreateTempSubdirectory("desktop-tests-").FullName;

    public static ServiceProvider Start(string folder, Action<IServiceCollection> register)
    {
        var services = new ServiceCollection()
            .AddLogging()
            .AddSingleton<IAppDataFolder>(new AppFolder(folder))
            .AddScoped<IDispatcher, Dispatcher>();
        register(services);
        return services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });
    }

    sealed record AppFolder(string Path) : IAppDataFolder;
}
