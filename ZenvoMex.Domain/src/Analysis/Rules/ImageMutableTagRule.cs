namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>A container image referenced by a mutable tag — <c>latest</c>, or no tag at all.</summary>
/// <remarks>
/// A mutable tag names no release, so two replicas pulled a minute apart need not hold the same code.
/// A digest-pinned reference is never one.
/// </remarks>
public sealed class ImageMutableTagRule : IAnalysisRule
{
    public const string Latest = "latest";

    public FindingRule Rule => FindingRules.ImageMutableTag;

    /// <summary>Whether an OCI image reference names its content by a tag the registry may repoint.</summary>
    public static bool IsMutable(string image)
    {
        ArgumentNullException.ThrowIfNull(image);
        // An image with a digest is never mutable, whatever tag stands beside it.
        if (image.Contains('@', StringComparison.Ordinal))
        {
            // A digest pins the content; any further tag is decoration the registry ignores.
            return false;
        }

        // The last path segment holds the name and any tag — the registry's own port sits before it.
        string name = image[(image.LastIndexOf('/') + 1)..];
        // Searching only the last segment keeps a registry port from reading as a tag. For
        // example, "host:5000/app" gives "app", which has no colon and so is mutable.
        // "host:5000/app:1.2" gives "app:1.2", which is not.
        int colon = name.LastIndexOf(':');

        // The comparison is ordinal and case-sensitive, so only lower-case "latest" counts. An
        // empty tag after a trailing colon is not treated as mutable.
        return colon < 0 || name[(colon + 1)..] == Latest;
    }

    /// <inheritdoc />
    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        return WorkloadFindings.ContainersOf(inspection)
            .Where(pair => pair.Container.Image is { } image && IsMutable(image))
            .Select(pair => WorkloadFindings.Of(Rule, pair.Workload, pair.Container) with { Detail = pair.Container.Image });
    }
}
