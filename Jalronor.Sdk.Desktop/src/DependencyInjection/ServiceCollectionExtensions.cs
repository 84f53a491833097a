using System.Text.Json.Serialization.Metadata;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Desktop.Network;
using Jalronor.Sdk.Desktop.Reopening;
using Jalronor.Sdk.Desktop.Sessions;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Desktop.Updates;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

/// <summary>Registers the desktop's parts.</summary>
public static class ServiceCollectionExtensions
{
    /// <summary>Registers which host runs the screens, as a service and as a value every component may cascade.</summary>
    public static IServiceCollection AddDesktopHostKind(this IServiceCollection services, DesktopHostKind kind)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.RemoveAll<DesktopHostKind>();
        services.Add(ServiceDescriptor.Singleton(typeof(DesktopHostKind), kind));
        services.AddCascadingValue(_ => kind);
        return services;
    }

    /// <summary>Registers the machine's files, the open dialog and external links through the dispatcher, and loopback listeners.</summary>
    public static IServiceCollection AddDesktopMachineIo(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddSingleton<IMachineFiles, MachineFiles>();
        services.TryAddSingleton<ILoopbackListeners, LoopbackListeners>();
        services.TryAddTransient<IQueryHandler<PickFileToOpen, string?>, PickFileToOpenHandler>();
        services.TryAddTransient<ICommandHandler<OpenExternalLink>, OpenExternalLinkHandler>();
        return services;
    }

    /// <summary>Registers the desktop settings: their file, the settings in force, and reading and saving them.</summary>
    public static IServiceCollection AddDesktopSettings(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.AddDesktopSettingsFile();
        services.TryAddSingleton(provider => new DesktopSettingsState(provider.GetRequiredService<DesktopSettingsFile>()));
        services.TryAddTransient<IQueryHandler<GetDesktopSettings, DesktopSettings>, GetDesktopSettingsHandler>();
        services.TryAddTransient<ICommandHandler<SaveDesktopSettings>, SaveDesktopSettingsHandler>();
        return services;
    }

    /// <summary>Adds a section of the app's own under <paramref name="key"/> of the settings file.</summary>
    public static IServiceCollection AddDesktopSettingsSection<T>(this IServiceCollection services, string key, JsonTypeInfo<T> typeInfo, T @default)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        ArgumentNullException.ThrowIfNull(typeInfo);
        services.AddDesktopSettingsFile();
        services.TryAddSingleton<IDesktopSettingsSection<T>>(new DesktopSettingsSection<T>(key, typeInfo, @default));
        services.TryAddSingleton(provider => new DesktopSettingsSectionState<T>(
            provider.GetRequiredService<IDesktopSettingsSection<T>>(), provider.GetRequiredService<DesktopSettingsFile>()));
        services.TryAddTransient<IStreamQueryHandler<WatchDesktopSettingsSection<T>, T>, WatchDesktopSettingsSectionHandler<T>>();
        services.TryAddTransient<ICommandHandler<SaveDesktopSettingsSection<T>>, SaveDesktopSettingsSectionHandler<T>>();
        return services;
    }

    /// <summary>Registers remembering the project to open again at the next start.</summary>
    public static IServiceCollection AddDesktopReopening(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.AddDesktopSettingsFile();
        services.TryAddSingleton<ReopeningTaken>();
        services.TryAddTransient<ReopeningHandlers>();
        services.TryAddTransient<ICommandHandler<KeepReopenedProject>>(provider => provider.GetRequiredService<ReopeningHandlers>());
        services.TryAddTransient<ICommandHandler<ForgetReopenedProject>>(provider => provider.GetRequiredService<ReopeningHandlers>());
        services.TryAddTransient<IQueryHandler<TakeProjectToReopen, string?>>(provider => provider.GetRequiredService<ReopeningHandlers>());
        return services;
    }

    /// <summary>Registers the loading of TLS material.</summary>
    public static IServiceCollection AddDesktopTlsMaterial(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddSingleton<TlsMaterial>();
        return services;
    }

    /// <summary>Registers the confirmations, with the skippable ones <paramref name="register"/> names.</summary>
    public static IServiceCollection AddDesktopConfirmations(this IServiceCollection services, Action<DesktopConfirmationsBuilder> register)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(register);
        var builder = new DesktopConfirmationsBuilder();
        register(builder);
        services.AddDesktopSettingsFile();
        services.TryAddSingleton(provider => new DesktopConfirmations([.. builder.Registered], provider.GetRequiredService<DesktopSettingsFile>()));
        return services;
    }

    /// <summary>Registers the editor sessions of the app, each scope's kept in a file of its own.</summary>
    public static IServiceCollection AddDesktopEditorSessions<TSession>(this IServiceCollection services, JsonTypeInfo<TSession> typeInfo, TSession fresh)
        where TSession : class
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(typeInfo);
        ArgumentNullException.ThrowIfNull(fresh);
        services.TryAddSingleton<TimeProvider>(TimeProvider.System);
        services.TryAddSingleton(provider => new EditorSessionFiles<TSession>(
            provider.GetRequiredService<IAppDataFolder>(), typeInfo, fresh, provider.GetRequiredService<TimeProvider>(),
            provider.GetRequiredService<ILogger<EditorSessionFiles<TSession>>>()));
        services.TryAddTransient<EditorSessionHandlers<TSession>>();
        services.TryAddTransient<IQueryHandler<GetEditorSession<TSession>, TSession>>(provider => provider.GetRequiredService<EditorSessionHandlers<TSession>>());
        services.TryAddTransient<ICommandHandler<SaveEditorSession<TSession>>>(provider => provider.GetRequiredService<EditorSessionHandlers<TSession>>());
        return services;
    }

    /// <summary>Registers the window layout: the tool windows <paramref name="declare"/> declares, and reading and saving each scope's arrangement.</summary>
    public static IServiceCollection AddDesktopWindowLayout(this IServiceCollection services, Action<WindowLayoutDefaults> declare)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(declare);
        var defaults = new WindowLayoutDefaults();
        declare(defaults);
        services.TryAddSingleton<TimeProvider>(TimeProvider.System);
        services.TryAddSingleton(defaults);
        services.TryAddSingleton<WindowArrangementFile>();
        services.TryAddTransient<WindowArrangementHandlers>();
        services.TryAddTransient<IQueryHandler<GetWindowArrangement, WindowArrangement>>(provider => provider.GetRequiredService<WindowArrangementHandlers>());
        services.TryAddTransient<ICommandHandler<SaveWindowArrangement>>(provider => provider.GetRequiredService<WindowArrangementHandlers>());
        return services;
    }

    /// <summary>Registers the update offer, set by the configuration section <c>DesktopUpdates</c>; with no source of updates, checks fail.</summary>
    public static IServiceCollection AddDesktopUpdates(this IServiceCollection services, IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);
        services.Configure<DesktopUpdateOptions>(configuration.GetSection(DesktopUpdateOptions.Section));
        services.TryAddSingleton<TimeProvider>(TimeProvider.System);
        services.TryAddSingleton<IDesktopUpdateSource, NoDesktopUpdateSource>();
        services.TryAddSingleton(provider => new DesktopUpdateOffer(
            provider.GetRequiredService<IDesktopUpdateSource>(), provider.GetRequiredService<IOptions<DesktopUpdateOptions>>(),
            provider.GetRequiredService<TimeProvider>(), provider.GetRequiredService<ILogger<DesktopUpdateOffer>>(),
            provider.GetService<DesktopSettingsState>()));
        return services;
    }

    /// <summary>The settings file that settings, sections, confirmations, reopening and the stored culture share.</summary>
    internal static IServiceCollection AddDesktopSettingsFile(this IServiceCollection services)
    {
        services.TryAddSingleton<TimeProvider>(TimeProvider.System);
        services.TryAddSingleton<DesktopSettingsFile>();
        return services;
    }
}
