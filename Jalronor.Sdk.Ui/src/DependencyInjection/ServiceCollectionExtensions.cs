using Microsoft.Extensions.Localization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.JSInterop;
using Jalronor.Sdk.Composition.Time;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Jalronor.Sdk.Ui.Components.Tables;
using Jalronor.Sdk.Ui.Components.Editor.Assists;

namespace Jalronor.Sdk.Ui.DependencyInjection;

/// <summary>
/// The bridge between the kit and the service host an app already owns.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the kit's services, then runs the optional configuration action against them.
    /// </summary>
    public static IServiceCollection AddUi(this IServiceCollection services,
                                           Action<UiBuilder>? build = null)
    {
        ArgumentNullException.ThrowIfNull(services);
        // Added before the caller's action runs, and deduplicated, so calling AddUi twice
        // registers the kit's icons once.
        UiBuilder.Add(services, EmbeddedIcons.OfTheKit);
        // The builder runs before the TryAdd calls below, so a service the caller registers here
        // wins over the kit's default.
        build?.Invoke(new UiBuilder(services));

        // Only where nothing was set before, so a host's own registration is the one this finds.
        services.TryAddSingleton<IIconSet, IconSet>();

        // The clock. TryAdd, since the host may register a TimeProvider of its own the same way the icon set lets
        // itself be replaced.
        services.TryAddSingleton<TimeProvider>(StorableTimeProvider.System);

        // Where a dialog's dragged size is kept, since there is no browser storage to keep it in.
        services.TryAddSingleton<Components.Overlays.IDialogSizes,
            Components.Overlays.InMemoryDialogSizes>();

        // TryAdd, like the icon set above, so a host that already composed its keyboard is the one the table reads.
        services.TryAddSingleton(Keyboard.OfThisMachine());

        // The table's keyboard handling, built over the keyboard above, and left to a host that composed its own.
        services.TryAddSingleton(provider =>
                                     new TableKeyboard(provider.GetRequiredService<Keyboard>()));

        // TryAdd, like the others, so an app may use its own. Scoped, since it works through the circuit's own
        // JS runtime.
        services.TryAddScoped(provider => new Clipboard(provider.GetRequiredService<IJSRuntime>()));

        // Singletons, with the localizer passed in as is.
        services.TryAddSingleton(provider =>
                                     new JsonInspections(provider
                                                             .GetRequiredService<
                                                                 IStringLocalizer<JsonInspections>>()));
        // Resolves the same TimeProvider as above, so a host-supplied clock also drives the value
        // hints.
        services.TryAddSingleton(provider =>
                                     new ValueHints(provider.GetRequiredService<IStringLocalizer<ValueHints>>(),
                                                    provider.GetRequiredService<TimeProvider>()));
        // Returned so calls can be chained on the host's collection.
        return services;
    }
}
