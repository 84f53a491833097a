/*
 * Registers DesktopUsage as a singleton whose DesktopTelemetryOptions are bound from the
 * DesktopTelemetry configuration section and then given the product name passed in. Resolving
 * DesktopUsage throws unless an IAppDataFolder and a logger are registered, because it is built
 * with GetRequiredService.
 */
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Desktop.Telemetry.DependencyInjection;

public static class ServiceCollectionExtensions
{
    /// <summary>Registers the local record of <paramref name="product"/>'s usage, set by the configuration section <c>DesktopTelemetry</c>.</summary>
    public static IServiceCollection AddDesktopTelemetry(this IServiceCollection services, IConfiguration configuration, string product)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentException.ThrowIfNullOrWhiteSpace(product);
        services.Configure<DesktopTelemetryOptions>(configuration.GetSection(DesktopTelemetryOptions.Section));
        // PostConfigure runs after every Configure, so this product name replaces any Product set
        // in configuration.
        services.PostConfigure<DesktopTelemetryOptions>(options => options.Product = product);
        // TryAdd keeps a TimeProvider or DesktopUsage that is already registered, so this call
        // does not replace them.
        services.TryAddSingleton<TimeProvider>(TimeProvider.System);
        services.TryAddSingleton(provider => new DesktopUsage(
            provider.GetRequiredService<IOptions<DesktopTelemetryOptions>>(), provider.GetRequiredService<IAppDataFolder>(),
            provider.GetRequiredService<TimeProvider>(), provider.GetRequiredService<ILogger<DesktopUsage>>()));
        return services;
    }
}
