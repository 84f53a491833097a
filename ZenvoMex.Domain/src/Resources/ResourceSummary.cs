namespace ZenvoMex.Domain.Resources;


/// <summary>A resource's row in a list: which resource it is, its Name, its Namespace, when it was created and its
/// <see cref="ResourceStatus">status</see>.</summary>
public sealed record ResourceSummary
{
    /// <summary>Which resource this row is of.</summary>
    public required ResourceKind Kind { get; init; }


    /// <summary>The resource's Name.</summary>
    public required string Name { get; init; }


    /// <summary>The Namespace of a namespaced one; <c>null</c> for the clusterscoped ones.</summary>
    public string? Namespace { get; init; }


    /// <summary>When the resource was created.</summary>
    public required DateTimeOffset CreatedAt { get; init; }


    /// <summary>What the status column says.</summary>
    public required ResourceStatus Status { get; init; }


    /// <summary>To represent the snapshot as a row in a list.</summary>
    public static ResourceSummary Of(ResourceKind kind, ResourceSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(kind);
        ArgumentNullException.ThrowIfNull(snapshot);

        // The status is worked out here, so a snapshot of a kind ResourceStatus.Of does not read
        // throws ArgumentException. Nothing checks that kind matches the snapshot's type; the row
        // takes kind as given.
        return new ResourceSummary
        {
            Kind = kind,
            Name = snapshot.Name,
            Namespace = snapshot.Namespace,
            CreatedAt = snapshot.CreatedAt,
            Status = ResourceStatus.Of(snapshot),
        };
    }
}
