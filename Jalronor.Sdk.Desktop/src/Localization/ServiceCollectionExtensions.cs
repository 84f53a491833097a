/*
 * Extension methods that wire localization into a service collection: one binds localization
 * options from the Localization section, one registers the stored-culture reader over the desktop
 * settings file, and one, called on the built provider, runs that reader once.
 */
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Localization.Cultures;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Localization.DependencyInjection;

public static class ServiceCollectionExtensions
{
    /// <summary>Registers localized strings, set by the configuration section <c>Localization</c>.</summary>
    public static IServiceCollection AddJalronorLocalization(this IServiceCollection services, IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);
        services.AddLocalization();
        services.Configure<LocalizationOptions>(configuration.GetSection("Localization"));
        return services;
    }

    /// <summary>Registers putting the culture of the desktop settings in force.</summary>
    public static IServiceCollection AddJalronorStoredCulture(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.AddDesktopSettingsFile();
        // TryAddSingleton keeps the first registration, so calling this twice still adds a single
        // reader; the factory lambda builds it because its constructor is internal.
        services.TryAddSingleton(provider => new StoredCultureSelection(
            provider.GetRequiredService<DesktopSettingsFile>(), provider.GetRequiredService<ILogger<StoredCultureSelection>>()));
        return services;
    }

    /// <summary>Puts the stored culture in force, when it is registered.</summary>
    public static Task UseJalronorCultureAsync(this IServiceProvider services)
    {
        ArgumentNullException.ThrowIfNull(services);
        // Without AddJalronorStoredCulture the service is absent, the null-conditional yields null
        // and a completed task is returned; the read itself cannot be cancelled.
        return services.GetService<StoredCultureSelection>()?.ReadAsync(CancellationToken.None) ?? Task.CompletedTask;
    }
}
