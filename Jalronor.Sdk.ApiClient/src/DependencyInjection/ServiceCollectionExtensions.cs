using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.ApiClient.Sessions;
using Jalronor.Sdk.Desktop.Machine;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.ApiClient.DependencyInjection;

public static class ServiceCollectionExtensions
{
    /// <summary>Keeps the API session in the host's <see cref="ISecretStore"/> under <paramref name="key"/>.</summary>
    public static IServiceCollection AddSecretApiSessionStore(this IServiceCollection services, string key)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        services.TryAddSingleton<IApiSessionStore>(provider =>
            new SecretApiSessionStore(provider.GetRequiredService<ISecretStore>(), key));
        return services;
    }

    /// <summary>Keeps the declaration of non-commercial use in a file under the application data folder.</summary>
    public static IServiceCollection AddFileNonCommercialUse(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddSingleton<INonCommercialUseStore, FileNonCommercialUseStore>();
        return services;
    }

    /// <summary>Takes the machine's id from what the system keeps to tell it apart.</summary>
    public static IServiceCollection AddHardwareMachineIdentity(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddSingleton<IMachineIdentity, HardwareMachineIdentity>();
        return services;
    }

    /// <summary>Keeps the license in a file under the application data folder.</summary>
    public static IServiceCollection AddFileLicenseStore(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddSingleton<ILicenseStore, FileLicenseStore>();
        return services;
    }
}
