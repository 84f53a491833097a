/*
 * Registers the infrastructure services in a dependency-injection container, so the application
 * layer's interfaces resolve to concrete implementations. The disk stores, the kubeconfig, the
 * shell tools and the loopback listeners are singletons shared by the whole container. The cluster
 * gateway, metrics, inspector, observations and Prometheus queries are scoped, so each scope gets
 * its own instances. Almost every registration is a TryAdd, so a service type that the caller
 * registered before this call keeps the caller's implementation.
 */
using ZenvoMex.Application.Analysis;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Application.Dashboards;
using ZenvoMex.Application.DependencyInjection;
using ZenvoMex.Application.Layout;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Application.Resources;
using ZenvoMex.Application.Timeline;
using ZenvoMex.Domain.Sessions;
using ZenvoMex.Infrastructure.Analysis;
using ZenvoMex.Infrastructure.Dashboards;
using ZenvoMex.Infrastructure.Kubernetes;
using ZenvoMex.Infrastructure.Layout;
using ZenvoMex.Infrastructure.Metrics;
using ZenvoMex.Infrastructure.Prometheus;
using ZenvoMex.Infrastructure.Sessions;
using ZenvoMex.Infrastructure.Shell;
using ZenvoMex.Infrastructure.Timeline;
using Jalronor.Sdk.Composition.Time;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Network;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace ZenvoMex.Infrastructure.DependencyInjection;

/// <summary>The ZenvoMex Infrastructure registrations: the kubeconfig, the ClusterGateway
/// over the KubernetesClient NuGet, the stores on disk, the shell tools, and the desktop's
/// window layout and editor sessions.</summary>
public static class ServiceCollectionExtensions
{
    /// <summary>Registers every Infrastructure service.</summary>
    /// <param name="services">The standard <see cref="IServiceCollection"/>.</param>
    /// <returns>The same <see cref="IServiceCollection"/>, for chaining.</returns>
    public static IServiceCollection AddTelnerixInfrastructure(this IServiceCollection services)
    {
        // Throws ArgumentNullException on a null collection before anything is registered.
        ArgumentNullException.ThrowIfNull(services);

        services.AddLogging();
        services.AddTelnerixSettingsSections();

        // Kubeconfig is registered as itself and IKubeconfig is then forwarded to it, so both
        // types resolve to one singleton instead of two copies with separate state.
        services.TryAddSingleton<Kubeconfig>();
        services.TryAddSingleton<IKubeconfig>(provider => provider.GetRequiredService<Kubeconfig>());

        // TryAddEnumerable adds this startup work to the IDesktopStartupWork list unless the same
        // implementation is already there, so calling this method twice does not queue it twice.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IDesktopStartupWork, KubeconfigReadAtStartup>());
        services.TryAddSingleton<IKubeconfigWriter, KubeconfigWriter>();
        // Registered as a ready-made instance, so every resolution of TimeProvider returns that
        // same object.
        services.TryAddSingleton<TimeProvider>(StorableTimeProvider.System);
        // This uses the same forwarding as the kubeconfig, but scoped: within one scope
        // ClusterGateway and IClusterGateway are the same instance, and a new scope gets a new
        // one.
        services.TryAddScoped<ClusterGateway>();
        services.TryAddScoped<IClusterGateway>(provider => provider.GetRequiredService<ClusterGateway>());
        services.TryAddScoped<ClusterMetrics>();
        services.TryAddScoped<IClusterMetrics>(provider => provider.GetRequiredService<ClusterMetrics>());
        services.TryAddScoped<IClusterInspector, ClusterInspector>();
        services.TryAddSingleton<IAnalysisSuppressionsStore, AnalysisSuppressionsFile>();
        services.TryAddSingleton<IUsageHistoryStore, UsageHistoryFiles>();
        services.TryAddSingleton<ITimelineStore, TimelineFiles>();
        services.TryAddScoped<IClusterObservations, ClusterObservations>();
        services.TryAddSingleton<PrometheusDiscovery>();
        services.TryAddScoped<IClusterPrometheus, ClusterPrometheus>();
        services.TryAddSingleton<IMetricsSourceStore, MetricsSourceFile>();
        services.TryAddSingleton<IDashboardsStore, DashboardsFile>();
        services.TryAddScoped<IPrometheusQueries, PrometheusQueries>();
        services.TryAddSingleton<IManifestReader, ManifestReader>();
        services.TryAddSingleton<IManifestWriter, ManifestWriter>();
        // Registered only as its concrete type with no interface, so consumers must request
        // LoginShellPath itself.
        services.TryAddSingleton<LoginShellPath>();
        services.TryAddSingleton<IAzureCli, AzureCli>();
        services.TryAddSingleton<IEarlierWindowLayout, EarlierLayoutFile>();
        // The machine's files and its loopback listeners, which the file reads and the port
        // forwards of the Application go through.
        services.TryAddSingleton<IMachineFiles, MachineFiles>();
        services.TryAddSingleton<ILoopbackListeners, LoopbackListeners>();
        services.AddDesktopWindowLayout(TelnerixWindowLayout.Declare);
        services.AddDesktopEditorSessions<TelnerixSession>(TelnerixEditorSessions.TypeInfo, TelnerixSession.Fresh);

        return services;
    }
}
