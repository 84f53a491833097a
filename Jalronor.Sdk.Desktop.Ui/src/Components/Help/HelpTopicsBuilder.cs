namespace Jalronor.Sdk.Desktop.Ui.Components.Help;

/// <summary>Collects the help addresses to register.</summary>
public sealed class HelpTopicsBuilder
{
    private readonly List<HelpTopic> _topics = [];

    internal HelpTopicsBuilder() { }

    /// <summary>The topics registered so far, in the order they were added.</summary>
    internal IReadOnlyList<HelpTopic> Registered => _topics;

    /// <summary>Registers the address <paramref name="address"/> under the topic key
    /// <paramref name="key"/>.</summary>
    public HelpTopicsBuilder Add(string key, Uri address)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        ArgumentNullException.ThrowIfNull(address);

        // Only absolute http or https addresses are accepted, so a help link can never open a file
        // path, a custom scheme or a relative address.
        if (!address.IsAbsoluteUri || address.Scheme != Uri.UriSchemeHttps && address.Scheme != Uri.UriSchemeHttp)
            throw new ArgumentException($"The address of the topic '{key}' is not an absolute http or https address.",
                nameof(address));

        // The key comparison is ordinal and case-sensitive, so "Export" and "export" count as two
        // topics. The linear scan is fine for the handful of topics a view registers.
        if (_topics.Any(topic => topic.Key == key)) throw new ArgumentException($"The topic '{key}' is already registered.", nameof(key));

        _topics.Add(new() { Key = key, Address = address });
        return this;
    }
}
