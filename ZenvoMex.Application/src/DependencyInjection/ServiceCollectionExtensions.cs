/*
 * Wires the application layer into dependency injection: command and query handlers found in one
 * assembly, the dispatcher, the clock, the settings sections, the state holders, the analysis
 * rules and the cluster connection lifecycle. Nearly every service goes through a TryAdd call, so
 * a host that registers one of these service types before calling this method keeps its own
 * registration. Most state is scoped, while a few holders are singletons shared by every scope.
 * The connection lifecycle is built by a factory, so each scope gets its own secret store
 * instance.
 */
using Jalronor.Sdk.Application.DependencyInjection;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Composition.Time;
using Jalronor.Sdk.Desktop.Connections;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Tunnels.Ssh;
using ZenvoMex.Application.Analysis;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Application.Dashboards;
using ZenvoMex.Application.Forwarding;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Application.Recommendations;
using ZenvoMex.Application.Resources;
using ZenvoMex.Application.Terminals;
using ZenvoMex.Application.Timeline;
using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Analysis.Rules;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace ZenvoMex.Application.DependencyInjection;

/// <summary>Registers the application half of Telnerix with an <see cref="IServiceCollection"/>.</summary>
public static class ServiceCollectionExtensions
{
    /// <summary>Registers the handlers of its commands and its queries, the <see cref="IDispatcher"/>, the <see cref="TimeProvider"/>
    /// of the clock, its settings sections, the state it keeps, its analysis rules and the connections to clusters.</summary>
    /// <returns>The same collection, for the registration to be chained.</returns>
    public static IServiceCollection AddZenmeViapplication(this IServiceCollection services)
    {
        // A null collection throws here, before anything is registered.
        ArgumentNullException.ThrowIfNull(services);

        services.AddApplication(ZenmeViapplication.Assembly);
        // TryAdd leaves an earlier IDispatcher registration in place, so a host can supply its own
        // dispatcher by registering it first.
        services.TryAddScoped<IDispatcher, Dispatcher>();
        // The same instance is shared for the whole container; tests can register another
        // TimeProvider before this call to control time.
        services.TryAddSingleton<TimeProvider>(StorableTimeProvider.System);
        // That method returns early when the kubeconfig section is already registered, so calling
        // it again here adds nothing twice.
        services.AddTelnerixSettingsSections();
        services.TryAddScoped<ClusterKinds>();
        services.TryAddScoped<ClusterSchemas>();
        services.TryAddScoped<ManifestTexts>();
        // The holders of the usage sampling and of the timeline recording, and the findings of Prometheus, outlive a scope;
        // the rest of the state is scoped.
        services.TryAddScoped<PodTerminals>();
        services.TryAddScoped<ActivePortForwards>();
        services.TryAddSingleton<UsageSamplingHolders>();
        services.TryAddScoped<UsageSamplers>();
        services.TryAddSingleton<PrometheusFindings>();
        services.TryAddScoped<UsageHistorySources>();
        services.TryAddScoped<SampledUsageHistory>();
        services.TryAddScoped<DashboardChanges>();
        services.TryAddScoped<RecentInspections>();
        services.TryAddScoped<RightsizingHistories>();
        services.TryAddSingleton<TimelineRecordingHolders>();
        services.TryAddScoped<TimelineRecorders>();
        services.AddZenmeVianalysisRules();
        services.AddDesktopTlsMaterial();
        // Both the connector and the lifecycle below are scoped, so the lifecycle built in a scope
        // receives the connector of that same scope.
        services.TryAddScoped<IConnector<KubeContext, OpenCluster>, ClusterConnector>();
        // A factory is used because the lifecycle also needs a reach and a secrets holder that are
        // created by hand rather than resolved; because it is scoped, each scope gets a fresh
        // secret store.
        services.TryAddScoped<ConnectionLifecycle<KubeContext, OpenCluster>>(provider => new(
            provider.GetRequiredService<IConnector<KubeContext, OpenCluster>>(),
            new DirectReach(),
            new SavedProjectSecrets(new InMemorySecretStore(), TheSecretsScope)));
        // Returning the collection lets callers chain further registrations.
        return services;
    }

    /// <summary>
    /// Passed as the scope name to SavedProjectSecrets in the lifecycle factory above.
    /// </summary>
    const string TheSecretsScope = "context";

    /// <summary>Registers the rules of analysis.</summary>
    private static void AddZenmeVianalysisRules(this IServiceCollection services)
    {
        // TryAddEnumerable skips a rule whose implementation type is already registered, so
        // repeated calls do not duplicate a rule; an IEnumerable of IAnalysisRule resolves the
        // rules in this registration order.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, PodCrashLoopRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, PodOomKilledRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, PodImagePullRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, PodUnschedulableRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, PodFrequentRestartsRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, WorkloadUnavailableRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, NodeNotReadyRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, NodePressureRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, NodeCordonedRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, ServiceNoEndpointsRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, IngressMissingServiceRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, PvcPendingRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, JobFailedRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, HpaAtMaximumRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, HpaMetricsUnavailableRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, FrequentWarningEventsRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, ContainerNoRequestsRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, ContainerNoMemoryLimitRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, ContainerNoReadinessRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, ContainerNoLivenessRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, ImageMutableTagRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, WorkloadSingleReplicaRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, WorkloadNoPdbRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, PdbBlocksDisruptionRule>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, ReplicasOnOneNodeRule>());
        // Each rule is a singleton, so one instance serves every scope and every analysis run.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAnalysisRule, RightsizingRule>());
    }
}
