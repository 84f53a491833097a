using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Maui.Files;
using Jalronor.Sdk.Desktop.Maui.Links;
using Jalronor.Sdk.Desktop.Maui.Lifetime;
using Jalronor.Sdk.Desktop.Maui.Storage;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using sys = System;

namespace Jalronor.Sdk.Desktop.Maui.DependencyInjection;

/// <summary>
/// <see cref="IServiceCollection"/> extensions.
/// </summary>
/// <remarks>
/// <para>
/// Register the desktop application back ends and services, under the MAUI host (.NET MAUI-flavored):
/// </para>
/// <code language="cs">
/// it.Services.AddDesktopMauiMachine();
/// </code>
/// </remarks>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the working of the desktop application over <see cref="DesktopHostKind.Maui"/>.
    /// </summary>
    /// <param name="services">Holds the service descriptors of the application.</param>
    /// <returns><paramref name="services"/>.</returns>
    public static IServiceCollection AddDesktopMauiMachine(this IServiceCollection services)
    {
        sys.ArgumentNullException.ThrowIfNull(services);

        // Registers which host kind is in use, before the services that belong to it.
        services.AddDesktopHostKind(DesktopHostKind.Maui);

        // Registers the shared platform default rather than a new instance.
        services.AddSingleton<ISecureStorage>(SecureStorage.Default);

        // The factory ignores the provider and builds one instance on first resolve.
        services.AddSingleton<IAppDataFolder>(
            implementationFactory: static provider => new MauiAppDataFolder());

        services.AddSingleton<ISecretStore, MauiSecretStore>();
        services.AddSingleton<IExternalLinks, MauiExternalLinks>();
        // The platform defaults are passed in directly, not resolved from the container, so
        // registering IFilePicker or IFileSaver changes nothing here.
        services.AddSingleton<IFileDialogs>(
            implementationFactory: static provider => new MauiFileDialogs(
                FilePicker.Default,
                CommunityToolkit.Maui.Storage.FileSaver.Default));

        services.AddDesktopMachineIo();

        // A single lifetime instance is shared by the whole application.
        services.AddSingleton<IDesktopLifetime, MauiDesktopLifetime>();

        return services;
    }
}
