using Jalronor.Sdk.Desktop.Updates;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Velopack;

namespace Jalronor.Sdk.Desktop.Velopack.DependencyInjection;

public static class ServiceCollectionExtensions
{
    static int _ran;

    /// <summary>
    /// Makes Velopack the source of the update offer, from the feed <c>DesktopUpdates:Feed</c>
    /// names. Velopack's start runs here, once: it answers the installer's hooks (which end the
    /// process) and tells Velopack where the app stands.
    /// </summary>
    public static IServiceCollection UsingVelopack(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        if (Interlocked.Exchange(ref _ran, 1) == 0)
            VelopackApp.Build().Run();
        services.Replace(ServiceDescriptor.Singleton<IDesktopUpdateSource, VelopackUpdateSource>());
        return services;
    }
}
