using Jalronor.Sdk.Desktop.Updates;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.Velopack.DependencyInjection;

public static class ServiceCollectionExtensions
{
    /// <summary>Makes Velopack the source of the update offer, from the feed <c>DesktopUpdates:Feed</c> names.</summary>
    public static IServiceCollection UsingVelopack(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.Replace(ServiceDescriptor.Singleton<IDesktopUpdateSource, VelopackUpdateSource>());
        return services;
    }
}
