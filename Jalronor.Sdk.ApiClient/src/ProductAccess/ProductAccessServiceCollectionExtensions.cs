using Jalronor.Sdk.ApiClient.Entitlements;
using Jalronor.Sdk.ApiClient.Identity;
using Jalronor.Sdk.Desktop.Links;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.ApiClient.ProductAccess;

public static class ProductAccessServiceCollectionExtensions
{
    /// <summary>The setting the API's address is read from.</summary>
    public const string ApiBaseAddressKey = "Jalronor:Api:BaseAddress";

    /// <summary>
    /// Registers <see cref="ProductAccess"/> for <paramref name="product"/>, whose licenses must carry
    /// <paramref name="feature"/>, with the API's clients at the address the setting
    /// <see cref="ApiBaseAddressKey"/> gives and the site at <see cref="JalronorSite.BaseAddressKey"/>.
    /// Each callback registers one piece the host chooses: where the session, the declaration of
    /// non-commercial use, the machine's id and the license are kept.
    /// </summary>
    /// <remarks>No key a license is taken with comes from settings: <see cref="ProductLicenseOptions"/> holds none.</remarks>
    public static IServiceCollection AddProductAccess(
        this IServiceCollection services,
        IConfiguration configuration,
        string product,
        string feature,
        Action<IServiceCollection> sessionStore,
        Action<IServiceCollection> nonCommercialUse,
        Action<IServiceCollection> machine,
        Action<IServiceCollection> licenseStore)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentException.ThrowIfNullOrWhiteSpace(product);
        ArgumentException.ThrowIfNullOrWhiteSpace(feature);
        ArgumentNullException.ThrowIfNull(sessionStore);
        ArgumentNullException.ThrowIfNull(nonCommercialUse);
        ArgumentNullException.ThrowIfNull(machine);
        ArgumentNullException.ThrowIfNull(licenseStore);

        services.AddOptions<ProductAccessOptions>().Configure(options =>
        {
            options.Product = product;
            options.Feature = feature;
        });
        services.AddOptions<ProductLicenseOptions>();

        // Without an address set, every call is answered as the API out of reach.
        var api = AddressOf(configuration, ApiBaseAddressKey);
        services.AddHttpClient<IIdentityClient, IdentityClient>(http => http.BaseAddress = api);
        services.AddHttpClient<IEntitlementsClient, EntitlementsClient>(http => http.BaseAddress = api);

        var site = AddressOf(configuration, JalronorSite.BaseAddressKey);
        services.TryAddSingleton(provider => new JalronorSite(site, provider.GetRequiredService<IExternalLinks>()));
        services.TryAddSingleton(TimeProvider.System);

        sessionStore(services);
        nonCommercialUse(services);
        machine(services);
        licenseStore(services);

        services.TryAddSingleton<ProductAccess>();
        return services;
    }

    /// <summary>The absolute address a setting gives, ending in a slash so routes go under it.</summary>
    private static Uri? AddressOf(IConfiguration configuration, string key)
    {
        if (configuration[key] is not { Length: > 0 } text)
            return null;
        if (!Uri.TryCreate(text, UriKind.Absolute, out var address))
            throw new InvalidOperationException($"The setting {key} is not an absolute address: {text}");
        return text.EndsWith('/') ? address : new Uri(text + "/");
    }
}
