using Jalronor.Sdk.Domain;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// What a cluster says its resources are, at the moment read.
/// </summary>
public sealed class ResourceListing
{
    /// <summary>
    /// Only the two factories build a listing, so a failure always has no items, no truncation and
    /// no version.
    /// </summary>
    private ResourceListing(IReadOnlyList<ResourceSnapshot> items, bool truncated, string? version, Result outcome)
    {
        Items = items;
        IsTruncated = truncated;
        Version = version;
        Outcome = outcome;
    }

    /// <summary>
    /// Gets the resources, as the cluster returned them.
    /// </summary>
    public IReadOnlyList<ResourceSnapshot> Items { get; }

    /// <summary>
    /// Gets a value indicating whether the cluster holds more of them than it returned.
    /// </summary>
    public bool IsTruncated { get; }

    /// <summary>
    /// Gets the version the listing stands at: the one to watch for what has changed from.
    /// </summary>
    public string? Version { get; }

    /// <summary>
    /// Gets whether or not the cluster read them.
    /// </summary>
    public Result Outcome { get; }

    /// <summary>
    /// Describes cluster's resources.
    /// </summary>
    /// <param name="items">The resources.</param>
    /// <param name="truncated">Indicates whether or not the cluster holds more of them than it returned.</param>
    /// <param name="version">Specifies the version the listing stands at.</param>
    /// <returns>What the cluster says about them.</returns>
    public static ResourceListing Listed(IEnumerable<ResourceSnapshot> items, bool truncated, string? version = null)
    {
        // A null collection is a caller's mistake, not a failed read, so it throws rather than
        // turning into a Failed listing.
        ArgumentNullException.ThrowIfNull(items);

        // Copies the items, so later changes to the source do not reach the listing.
        return new ResourceListing([.. items], truncated, version, Result.Success());
    }

    /// <summary>
    /// Describes a cluster from which the resources could not be read.
    /// </summary>
    /// <param name="error">Explains why.</param>
    /// <returns>What the cluster says.</returns>
    public static ResourceListing Failed(Error error) => new([], false, null, Result.Failure(error));
}
