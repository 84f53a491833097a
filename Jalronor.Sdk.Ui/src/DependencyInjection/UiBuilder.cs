using Microsoft.Extensions.DependencyInjection;
using Jalronor.Sdk.Ui.Primitives.Icons;

namespace Jalronor.Sdk.Ui.DependencyInjection;

/// <summary>
/// The hand handed to the method <see cref="ServiceCollectionExtensions.AddUi"/> takes, the way an options hand is for
/// something worth configuring.
/// </summary>
/// <remarks>
/// It runs before the kit's own registrations, which only write where nothing was set before, so a tenant's own
/// registration is still the one the kit reads.
/// </remarks>
public sealed class UiBuilder
{
    private readonly IServiceCollection _services;

    internal UiBuilder(IServiceCollection services)
    {
        _services = services;
    }

    // Registers a set of embedded icons once, however often the kit is added.
    internal static void Add(IServiceCollection services, EmbeddedIcons icons)
    {
        // Identity rests on Equals against registered instances, so a different EmbeddedIcons
        // object that compares equal is also skipped; factory or type registrations are never
        // matched.
        if (services.Any(service =>
                             service.ServiceType == typeof(EmbeddedIcons) &&
                             Equals(service.ImplementationInstance, icons)))
        {
            return;
        }

        // Plain Add rather than TryAdd, so several distinct icon sets can sit side by side as
        // EmbeddedIcons registrations.
        services.AddSingleton(icons);
    }
}
