using System.Collections.Frozen;
using Jalronor.Sdk.Desktop.Links;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Desktop.Ui.Components.Help;

/// <summary>
/// The addresses help is pointed at, looked up by topic key: <see cref="HelpFor"/> hands a view the callback for
/// one of them, opening its address with the host.
/// </summary>
public sealed class HelpTopics
{
    private readonly FrozenDictionary<string, Uri> _addresses;
    private readonly IExternalLinks _links;

    // The addresses arrive already checked by HelpTopicsBuilder.Add.
    internal HelpTopics(IEnumerable<HelpTopic> topics, IExternalLinks links)
    {
        // Keys compare ordinally, so lookups are case-sensitive, matching the ordinal duplicate
        // check in the builder; a duplicate key here would throw, but the builder already rejects
        // duplicates.
        _addresses = topics.ToFrozenDictionary(topic => topic.Key, topic => topic.Address, StringComparer.Ordinal);
        _links = links;
    }

    /// <summary>The address of the topic under <paramref name="topic"/>, or null if none was registered under
    /// it.</summary>
    public Uri? AddressOf(string topic)
    {
        ArgumentNullException.ThrowIfNull(topic);

        return _addresses.GetValueOrDefault(topic);
    }

    /// <summary>
    /// The callback opening the topic under <paramref name="topic"/> in the browser, or default if none was
    /// registered under it.
    /// </summary>
    public EventCallback HelpFor(string topic)
    {
        var address = AddressOf(topic);

        // With an unknown topic the default callback is returned, so a view can bind it and a
        // click does nothing. Cancellation is not offered because the callback has no token to
        // pass along.
        return address is null
            ? default
            : new EventCallback(null, new Func<Task>(() => _links.OpenAsync(address, CancellationToken.None)));
    }
}
