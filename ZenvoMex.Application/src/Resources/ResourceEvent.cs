namespace ZenvoMex.Application.Resources;

/// <summary>
/// What happens to a watched manifest.</summary>
public sealed record ResourceEvent
{
    /// <summary>
    /// The kind of the event.</summary>
    public required ResourceEventKind Kind { get; init; }

    /// <summary>
    /// The manifest when the watching is of a resource of the cluster.</summary>
    public ZenvoMex.Domain.Resources.ResourceSnapshot? Snapshot { get; init; }

    /// <summary>
    /// The manifest when it comes from the host, present by definition.</summary>
    public WatchedManifest? Manifest { get; init; }

    /// <summary>
    /// The computed fingerprint the renderer keeps to detect no change.</summary>
    public string? Version { get; init; }

    /// <summary>
    /// The text that explains why a watching fails.</summary>
    public string? Message { get; init; }

    /// <summary>
    /// The opening of a watching.</summary>
    /// <returns>The event of the opening.</returns>
    public static ResourceEvent Opened() => new()
    {
        Kind = ResourceEventKind.Opened
    };

    /// <summary>
    /// A resource that was added, modified or removed.</summary>
    /// <param name="kind">The kind of the event, an addition, a
    /// modification or a deletion.</param>
    /// <param name="snapshot">The manifest that changed.</param>
    /// <param name="version">The computed fingerprint.</param>
    /// <returns>The event.</returns>
    public static ResourceEvent Changed(
        ResourceEventKind kind,
        ZenvoMex.Domain.Resources.ResourceSnapshot snapshot,
        string version)
    {
        // A null snapshot throws before the kind is checked.
        ArgumentNullException.ThrowIfNull(snapshot);

        // Only the three change kinds are accepted. Opened, Bookmark, Expired and Failed have
        // their own factories and carry no manifest.
        if (kind is not (ResourceEventKind.Added or ResourceEventKind.Modified
            or ResourceEventKind.Deleted))
        {
            // The rejected kind is reported as the actual value.
            throw new ArgumentOutOfRangeException(nameof(kind), kind,
                "An event of a resource is added, modified or deleted.");
        }

        // Only Snapshot is set and Manifest stays null, so a consumer can tell the source by which
        // one is present.
        return new()
        {
            Kind = kind,
            Snapshot = snapshot,
            Version = version
        };
    }

    /// <summary>
    /// A manifest from the host that appears as known.</summary>
    /// <param name="kind">The kind of the event, an addition for the initial
    /// listing, a modification for one that comes back.</param>
    /// <param name="manifest">The manifest from the host.</param>
    /// <param name="version">The computed fingerprint.</param>
    /// <returns>The event.</returns>
    public static ResourceEvent Changed(
        ResourceEventKind kind, WatchedManifest manifest, string version)
    {
        ArgumentNullException.ThrowIfNull(manifest);

        // Accepts the same three kinds as for a cluster snapshot, Deleted included.
        if (kind is not (ResourceEventKind.Added or ResourceEventKind.Modified
            or ResourceEventKind.Deleted))
        {
            throw new ArgumentOutOfRangeException(nameof(kind), kind,
                "An event of a resource is added, modified or deleted.");
        }

        // Only Manifest is set and Snapshot stays null.
        return new()
        {
            Kind = kind,
            Manifest = manifest,
            Version = version
        };
    }

    /// <summary>
    /// A resource version reached, without any change.</summary>
    /// <param name="version">The computed fingerprint.</param>
    /// <returns>The event.</returns>
    public static ResourceEvent Bookmark(string version) => new()
    {
        Kind = ResourceEventKind.Bookmark,
        Version = version
    };

    /// <summary>
    /// The closing because the resource version is no longer valid.</summary>
    /// <returns>The event.</returns>
    public static ResourceEvent Expired() => new()
    {
        Kind = ResourceEventKind.Expired
    };

    /// <summary>
    /// A watching that fails.</summary>
    /// <param name="message">The text that explains the failure.</param>
    /// <returns>The event.</returns>
    public static ResourceEvent Failed(string message)
    {
        // Failed is the only kind that carries a Message, so the message must not be null.
        ArgumentNullException.ThrowIfNull(message);

        return new()
        {
            Kind = ResourceEventKind.Failed,
            Message = message
        };
    }
}
