using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Desktop.Ui.Components.Documentation;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Desktop.Ui.Components.Help;
using Jalronor.Sdk.Desktop.Ui.Components.Updates;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.Ui.DependencyInjection;

/// <summary>
/// Each method can be called more than once; the shared services are added only the first time.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the help topics the builder defines, along with the help-topic set.
    /// </summary>
    /// <param name="services">The services to configure.</param>
    /// <param name="topics">Configures the help topics to register.</param>
    /// <returns><c>services</c> itself, so it chains.</returns>
    /// <exception cref="ArgumentException">A topic's <c>Key</c> is already registered.</exception>
    public static IServiceCollection AddHelpTopics(this IServiceCollection services, Action<HelpTopicsBuilder> topics)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(topics);

        var builder = new HelpTopicsBuilder();
        // The builder is filled before anything is checked, so a throwing delegate leaves the
        // services untouched.
        topics(builder);

        // The given topics are checked against the ones already registered as plain instances.
        var existingKeys = services
                           .Where(service => service.ServiceType == typeof(HelpTopic) && service.ImplementationInstance is HelpTopic)
                           .Select(service => ((HelpTopic)service.ImplementationInstance!).Key)
                           .ToHashSet(StringComparer.Ordinal);

        foreach (HelpTopic topic in builder.Registered)
        {
            // Keys compare ordinally, so "Intro" and "intro" are different topics; a duplicate
            // throws before it is added, leaving the topics earlier in this call registered.
            if (!existingKeys.Add(topic.Key)) throw new ArgumentException($"The topic '{topic.Key}' is already registered.", nameof(topics));

            services.AddSingleton(topic);
        }

        // The set is built out of *every* registered topic, and only the first call adds it.
        services.TryAddSingleton(provider =>
            new HelpTopics(provider.GetServices<HelpTopic>(), provider.GetRequiredService<IExternalLinks>()));

        return services;
    }

    /// <summary>
    /// Registers the window notifications and the window copying.
    /// </summary>
    /// <param name="services">The services to configure.</param>
    /// <returns><c>services</c> itself, so it chains.</returns>
    public static IServiceCollection AddWindowNotifications(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // Without a TimeProvider registered, the centre falls back to the system clock; TryAdd
        // keeps a registration made beforehand.
        services.TryAddScoped(provider => new WindowNotificationCentre(provider.GetService<TimeProvider>() ?? TimeProvider.System));
        services.TryAddScoped<WindowCopying>();

        return services;
    }

    /// <summary>
    /// Registers the version that runs, read from the update settings.
    /// </summary>
    /// <param name="services">The services to configure.</param>
    /// <returns><c>services</c> itself, so it chains.</returns>
    public static IServiceCollection AddDesktopVersionRunning(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.AddOptions();
        services.TryAddSingleton<VersionRunning>();

        return services;
    }

    /// <summary>
    /// Registers the documentation topics the builder defines, their texts taken from the resources of
    /// <typeparamref name="TTexts"/>, along with the topic set.
    /// </summary>
    /// <param name="services">The services to configure.</param>
    /// <param name="topics">Configures the topics to register.</param>
    /// <returns><c>services</c> itself, so it chains.</returns>
    public static IServiceCollection AddDocumentation<TTexts>(this IServiceCollection services, Action<DocumentationBuilder> topics)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(topics);

        var builder = new DocumentationBuilder(typeof(TTexts));
        topics(builder);

        foreach (var topic in builder.Registered)
        {
            services.AddSingleton(topic);
        }

        services.TryAddSingleton(provider => new DocumentationTopics(provider.GetServices<DocumentationTopic>()));

        return services;
    }
}
