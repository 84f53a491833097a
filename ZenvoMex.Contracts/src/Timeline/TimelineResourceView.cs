namespace ZenvoMex.Contracts.Timeline;

/// <summary>
/// The compact identity of one observed entity.  The same single-slash ref the dashboard's
/// list items carry, because a lane row is almost always the row the dashboard would click.
/// </summary>
public sealed record TimelineResourceView
{
    /// <summary>The canonical Kind; the kind whose watch recorded the change.</summary>
    public required string Kind { get; init; }

    /// <summary>Namespace or scope; absent for cluster-scoped resources.</summary>
    public string? Namespace { get; init; }

    /// <summary>
    /// Required even when Namespace is absent, so a cluster-scoped resource is identified by Kind
    /// and Name alone.
    /// </summary>
    public required string Name { get; init; }
}
