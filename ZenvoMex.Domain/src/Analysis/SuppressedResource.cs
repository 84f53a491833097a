namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// A resource a rule was deliberately told to leave alone.
/// </summary>
public sealed record SuppressedResource
{
    /// <summary>
    /// Kind of the suppressed resource.
    /// </summary>
    public required string Kind
    {
        get;
        // Is compares Kind ordinally, so a kind differing only in letter case never matches this
        // entry.
        init => field = value;
    }

    /// <summary>
    /// Namespace of the suppressed resource. Empty for cluster-scoped
    /// resources.
    /// </summary>
    public string Namespace
    {
        get;
        // Is compares this ordinally too, so an entry for a cluster-scoped resource must carry the
        // same namespace value as the finding's resource.
        init => field = value;
    }

    /// <summary>
    /// Name of the suppressed resource.
    /// </summary>
    public required string Name
    {
        get;
        init => field = value;
    }

    /// <summary>
    /// Builds a suppression entry from a finding's resource.
    /// </summary>
    /// <param name="resource">Resource to match.</param>
    public static SuppressedResource Of(FindingResource resource)
    {
        // A null resource throws here, while Is simply returns false for null instead of throwing.
        ArgumentNullException.ThrowIfNull(resource);

        return new SuppressedResource
        {
            Kind = resource.Kind,
            Namespace = resource.Namespace,
            Name = resource.Name,
        };
    }

    /// <summary>
    /// Whether the given resource is exactly this one.
    /// </summary>
    /// <param name="resource">Resource to compare.</param>
    public bool Is(FindingResource resource) =>
        resource is not null
        && string.Equals(Kind, resource.Kind, StringComparison.Ordinal)
        && string.Equals(Namespace, resource.Namespace, StringComparison.Ordinal)
        && string.Equals(Name, resource.Name, StringComparison.Ordinal);
}
