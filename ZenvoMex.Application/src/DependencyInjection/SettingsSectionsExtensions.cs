/*
 * Registers two desktop settings sections, logs and kubeconfig, each with a section name,
 * source-generated JSON type info and a default value. The guard looks only for the kubeconfig
 * section, and treats it as proof that both sections are already registered.
 */
using System.Text.Json.Serialization.Metadata;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Storage;
using ZenvoMex.Application.Settings;
using ZenvoMex.Domain.Settings;
using Microsoft.Extensions.DependencyInjection;
using static System.Text.Json.JsonSerializer;

namespace ZenvoMex.Application.DependencyInjection;

/// <summary>Registers the settings sections of Telnerix: <see cref="AppLogOptions"/> and <see cref="AppKubeconfig"/>.</summary>
public static class SettingsSectionsExtensions
{
    /// <summary>
    /// Section name passed to AddDesktopSettingsSection for the log options.
    /// </summary>
    public const string Logs = "logs";

    /// <summary>
    /// Section name passed to AddDesktopSettingsSection for the kubeconfig.
    /// </summary>
    public const string Kubeconfig = "kubeconfig";

    /// <summary>Registers both sections of Telnerix, unless the section of the kubeconfig is already registered.</summary>
    public static IServiceCollection AddTelnerixSettingsSections(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        // If a host registered only the kubeconfig section, the logs section is skipped as well.
        if (services.Any(service => service.ServiceType == typeof(IDesktopSettingsSection<AppKubeconfig>)))
            return services;
        return services.AddDesktopSettingsSection<AppLogOptions>(
                Logs,
                SettingsJsonContext.Default.AppLogOptions,
                AppLogOptions.Default)
            .AddDesktopSettingsSection<AppKubeconfig>(
                Kubeconfig,
                SettingsJsonContext.Default.AppKubeconfig,
                AppKubeconfig.Default);
    }
}
