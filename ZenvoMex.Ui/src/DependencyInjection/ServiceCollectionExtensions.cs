/*
 * Registers the services this user interface needs into a Microsoft dependency injection
 * collection, and connects sign-in and licensing for the product. AddTelnerixUi sets the
 * localization resource folder, a shared TimeProvider and the base UI services. It adds
 * confirmations, help topics and documentation only when they are not already present, then
 * registers the query, stream and command handlers that lay out and draw cluster, log, terminal
 * and manifest views. AddZenmeViaccount checks its host-supplied callbacks and hands them, with
 * the product name and its entitlements, to AddProductAccess.
 */
using ZenvoMex.Application.Logs;
using ZenvoMex.Application.Terminals;
using ZenvoMex.Contracts.Entitlements;
using ZenvoMex.Contracts.Logs;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Ui.Components.Analysis;
using ZenvoMex.Ui.Components.Clusters;
using ZenvoMex.Ui.Components.Confirmations;
using ZenvoMex.Ui.Components.Dashboards;
using ZenvoMex.Ui.Components.Documentation;
using ZenvoMex.Ui.Components.Editor;
using ZenvoMex.Ui.Components.Help;
using ZenvoMex.Ui.Components.Logs;
using ZenvoMex.Ui.Components.Metrics;
using ZenvoMex.Ui.Components.Timeline;
using ZenvoMex.Ui.Components.Topology;
using ZenvoMex.Ui.Screens.Cluster;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Composition.Time;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Ui.Components.Documentation;
using Jalronor.Sdk.Desktop.Ui.Components.Help;
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using Jalronor.Sdk.Desktop.Ui.DependencyInjection;
using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.Entitlements.Contracts;
using Jalronor.Sdk.Ui.Components.Editor;
using Jalronor.Sdk.Ui.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace ZenvoMex.Ui.DependencyInjection;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Folder that the localization options use as the prefix when looking up resource files.
    /// </summary>
    private const string TheResources = "Resources";
    /// <summary>
    /// Product name under which AddProductAccess registers sign-in and licensing.
    /// </summary>
    private const string Telnerix = "telnerix";

    /// <summary>
    /// Registers the Telnerix user interface services. Calling it more than once is harmless,
    /// because every registration either uses TryAdd or is guarded by a check for an existing
    /// service.
    /// </summary>
    public static IServiceCollection AddTelnerixUi(this IServiceCollection services)
    {
        // Fails at the call site before anything is registered, so a null collection never leaves
        // the container partly filled.
        ArgumentNullException.ThrowIfNull(services);

        // Configure adds a configuration action rather than replacing earlier ones; all actions
        // run in registration order, so a host action registered after this one can change
        // ResourcesPath again.
        services.Configure<LocalizationOptions>(options => options.ResourcesPath = TheResources);
        // If a host registered its own TimeProvider first, that one is kept; otherwise every
        // consumer shares the single system-clock instance.
        services.TryAddSingleton<TimeProvider>(StorableTimeProvider.System);
        services.AddUi();

        // DesktopConfirmations is registered at most once, so a host that has already registered
        // confirmations keeps its own set and Telnerix's are not added on top.
        if (!services.Any(service => service.ServiceType == typeof(DesktopConfirmations)))
        {
            services.AddDesktopConfirmations(TelnerixConfirmations.Register);
        }

        // The guard matches on topic keys rather than on a service type, because help topics are
        // added as separate instances; calling this method twice then does not register each
        // Telnerix topic a second time.
        if (!services.Any(service =>
                service.ImplementationInstance is HelpTopic topic
                && TelnerixHelp.Keys.Contains(topic.Key)))
        {
            services.AddHelpTopics(TelnerixHelp.Register);
        }

        // Any existing DocumentationTopics registration, whoever added it, makes this call skip
        // the Telnerix documentation.
        if (!services.Any(service => service.ServiceType == typeof(DocumentationTopics)))
        {
            services.AddDocumentation<TelnerixDocumentation>(TelnerixDocumentation.Register);
        }

        // Scoped, so all services resolved within one scope share a single ClusterSession, while
        // each ClusterRefusalTexts request gets a new instance.
        services.TryAddScoped<ClusterSession>();
        services.TryAddTransient<ClusterRefusalTexts>();

        // Each handler is keyed by its interface with both the request and the result type, so a
        // host that registered its own handler for the same pair earlier keeps it. Transient
        // lifetime gives every resolution a fresh handler.
        services.TryAddTransient<IQueryHandler<LayResourceKinds, ResourceKindsLayout>, LayResourceKindsHandler>();
        services.TryAddTransient<IQueryHandler<LayResourceTree, ResourceTreeLayout>, LayResourceTreeHandler>();
        services.TryAddTransient<IQueryHandler<LayClusterOverview, ClusterOverviewDrawing>, LayClusterOverviewHandler>();
        services.TryAddTransient<IQueryHandler<LayWorkloadMetrics, WorkloadMetricsDrawing>, LayWorkloadMetricsHandler>();
        services.TryAddTransient<IQueryHandler<LayDashboardChart, DashboardChartDrawing>, LayDashboardChartHandler>();
        services.TryAddTransient<IQueryHandler<LayClusterTopology, ClusterTopologyDrawing>, LayClusterTopologyHandler>();
        services.TryAddTransient<IQueryHandler<LayClusterFindings, ClusterFindingsDrawing>, LayClusterFindingsHandler>();
        services.TryAddTransient<IQueryHandler<LayClusterTimeline, ClusterTimelineDrawing>, LayClusterTimelineHandler>();
        // Stream handlers are registered the same way, keyed by the request and the event type
        // they yield rather than by a single result.
        services.TryAddTransient<IStreamQueryHandler<WatchResourceTable, ResourceWatchEvent>, WatchResourceTableHandler>();
        services.TryAddTransient<IStreamQueryHandler<FollowPodLogInto, PodLogEvent>, FollowPodLogIntoHandler>();
        services.TryAddTransient<IStreamQueryHandler<FollowWorkloadLogInto, WorkloadLogEvent>, FollowWorkloadLogIntoHandler>();
        // The one command handler here maps a DownloadLogLines request to a PodLogDownload result.
        services.TryAddTransient<ICommandHandler<DownloadLogLines, PodLogDownload>, DownloadLogLinesHandler>();
        services.TryAddTransient<IQueryHandler<LayLogRows, LogRowsLaid>, LayLogRowsHandler>();
        services.TryAddTransient<IQueryHandler<SearchLog, LogSearchResult>, SearchLogHandler>();
        services.TryAddTransient<IStreamQueryHandler<FollowPodTerminalInto, PodTerminalEnded>, FollowPodTerminalIntoHandler>();
        services.TryAddTransient<IStreamQueryHandler<WatchResourceManifestInto, ManifestWatchSeen>, WatchResourceManifestIntoHandler>();
        services.TryAddTransient<IQueryHandler<DrawManifestProblems, ManifestProblemsDrawn>, DrawManifestProblemsHandler>();
        services.TryAddTransient<IQueryHandler<DrawSecretManifest, SecretManifestDrawn>, DrawSecretManifestHandler>();
        services.TryAddTransient<IQueryHandler<DrawManifestCompletion, CodeCompletion>, DrawManifestCompletionHandler>();
        services.TryAddTransient<IQueryHandler<DrawManifestDocumentation, CodeDocumentation>, DrawManifestDocumentationHandler>();
        // Scoped like ClusterSession, so one SettingsOpening is shared within a scope.
        services.TryAddScoped<SettingsOpening>();
        services.AddWindowNotifications();
        services.AddDesktopVersionRunning();

        // Returns the same collection so further registrations can be chained.
        return services;
    }

    /// <summary>
    /// Connects sign-in and licensing under the "telnerix" product name. Each callback registers
    /// one storage or identity piece chosen by the host, and none of them may be null.
    /// </summary>
    public static IServiceCollection AddZenmeViaccount(
        this IServiceCollection services,
        IConfiguration configuration,
        Action<IServiceCollection> sessionStore,
        Action<IServiceCollection> nonCommercialUse,
        Action<IServiceCollection> machine,
        Action<IServiceCollection> licenseStore)
    {
        // Every argument is checked before AddProductAccess runs, so a missing callback fails here
        // instead of partway through the product-access registration.
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(sessionStore);
        ArgumentNullException.ThrowIfNull(nonCommercialUse);
        ArgumentNullException.ThrowIfNull(machine);
        ArgumentNullException.ThrowIfNull(licenseStore);

        // Passes the fixed product name and the entitlement names built from
        // TelnerixFeature.Entitlements, together with the host's four callbacks, which pick the
        // session store, non-commercial use, machine identity and license store.
        return services.AddProductAccess(
            configuration,
            Telnerix,
            EntitlementNaming.Of(TelnerixFeature.Entitlements),
            sessionStore,
            nonCommercialUse,
            machine,
            licenseStore);
    }
}
