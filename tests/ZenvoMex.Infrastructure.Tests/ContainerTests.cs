using System.Reflection;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.DependencyInjection;
using ZenvoMex.Application.DependencyInjection;
using ZenvoMex.Infrastructure.DependencyInjection;

namespace ZenvoMex.Infrastructure.Tests;

/// <summary>The Application's ports, joined to the Infrastructure as the program joins them.</summary>
public sealed class ContainerTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("zenvomex-container").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public async Task EveryRegisteredServiceResolvesInAValidatedContainer()
    {
        var services = new ServiceCollection();
        // The host's own part: the folder the app keeps its files in, its dialogs and its lifetime.
        services.AddSingleton<IAppDataFolder>(new Folder(_folder));
        services.AddSingleton(DispatchProxy.Create<IFileDialogs, HostOnly>());
        services.AddSingleton(DispatchProxy.Create<IDesktopLifetime, HostOnly>());
        services.AddZenmeViapplication();
        services.AddTelnerixInfrastructure();

        await using var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });
        await using var scope = provider.CreateAsyncScope();
        foreach (var type in services.Select(service => service.ServiceType).Where(type => !type.IsGenericTypeDefinition).Distinct())
        {
            Assert.NotEmpty(scope.ServiceProvider.GetServices(type));
        }
    }

    /// <summary>A part only the desktop host has; nothing here calls it.</summary>
    public class HostOnly : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) => throw new NotSupportedException();
    }

    private sealed class Folder(string path) : IAppDataFolder
    {
        public string Path { get; } = path;
    }
}
