namespace ZenvoMex.Infrastructure.Kubernetes;

// One paged list, in the items order the API server gave for that page.
internal sealed record ObservedPage
{
    public required IReadOnlyList<ZenvoMex.Domain.Timeline.ObservedState> States { get; init; }

    /// <summary>
    /// The list's resource version, which a later watch can resume from.
    /// </summary>
    public string? Version { get; init; }

    /// <summary>
    /// Null means no further page; an empty continue token is turned into null.
    /// </summary>
    public string? Continue { get; init; }
}
