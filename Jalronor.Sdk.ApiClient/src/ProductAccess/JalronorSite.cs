using Jalronor.Sdk.Desktop.Links;

namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>
/// The maker's web site: the pages a person signs up, gets a new password, looks at prices and
/// manages the subscription on, opened in the browser through the host's <see cref="IExternalLinks"/>.
/// Opening a page grants nothing: nothing comes back from the site into the product.
/// </summary>
public sealed class JalronorSite
{
    /// <summary>The setting the site's address is read from.</summary>
    public const string BaseAddressKey = "Jalronor:Site:BaseAddress";

    private readonly Uri? _address;
    private readonly IExternalLinks _links;

    /// <param name="address">The site's address; <c>null</c> when no setting gives one.</param>
    public JalronorSite(Uri? address, IExternalLinks links)
    {
        ArgumentNullException.ThrowIfNull(links);
        if (address is { IsAbsoluteUri: false })
            throw new ArgumentException("The site's address is absolute.", nameof(address));
        // A trailing slash makes a page's path go under the address rather than beside its last segment.
        _address = address is null || address.AbsolutePath.EndsWith('/') ? address : new Uri(address + "/");
        _links = links;
    }

    /// <summary>The page a subscription is managed on, an offline activation among it.</summary>
    public string SubscriptionPage => "subscription";

    /// <summary>The address of <paramref name="page"/> on the site.</summary>
    /// <exception cref="InvalidOperationException">No setting gives the site's address.</exception>
    public Uri AddressOf(string page)
    {
        ArgumentNullException.ThrowIfNull(page);
        return new Uri(_address ?? throw new InvalidOperationException(
            $"The site's address is not set; the setting {BaseAddressKey} gives it."), page);
    }

    public Task SignUpAsync(CancellationToken cancellationToken = default) =>
        OpenAsync("sign-up", cancellationToken);

    public Task ForgotPasswordAsync(CancellationToken cancellationToken = default) =>
        OpenAsync("forgot-password", cancellationToken);

    public Task PricingAsync(CancellationToken cancellationToken = default) =>
        OpenAsync("pricing", cancellationToken);

    public Task SubscriptionAsync(CancellationToken cancellationToken = default) =>
        OpenAsync(SubscriptionPage, cancellationToken);

    private Task OpenAsync(string page, CancellationToken cancellationToken) =>
        _links.OpenAsync(AddressOf(page), cancellationToken);
}
