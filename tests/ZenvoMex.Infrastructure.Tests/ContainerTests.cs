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
    public void EveryRegisteredServiceResolvesInAValidatedContainer()
    {
        var services = new ServiceCollection();
        // The host's own part: the folder the app keeps its files in.
        services.AddSingleton<IAppDataFolder>(new Folder(_folder));
        services.AddZenmeViapplication();
        services.AddTelnerixInfrastructure();

        using var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });
        using var scope = provider.CreateScope();
        foreach (var type in services.Select(service => service.ServiceType).Where(type => !type.IsGenericTypeDefinition).Distinct())
        {
            Assert.NotEmpty(scope.ServiceProvider.GetServices(type));
        }
    }

    private sealed class Folder(string path) : IAppDataFolder
    {
        public string Path { get; } = path;
    }
}
