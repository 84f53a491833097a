using System.Diagnostics.CodeAnalysis;


namespace ZenvoMex.Domain.Resources;


/// <summary>
/// The part of a cluster's resource that every kind has: its <see cref="Name"/>, its <see cref="Namespace"/>, its
/// <see cref="CreatedAt"/> and whether it is being deleted. Each kind of resource derives its own snapshot from this.
/// </summary>
public abstract record ResourceSnapshot
{
    /// <summary>The resource's Name.</summary>
    public required string Name { get; init; }


    /// <summary>The Namespace of a namespaced one; <c>null</c> for the clusterscoped ones.</summary>
    public string? Namespace { get; init; }


    /// <summary>When the resource was created.</summary>
    public required DateTimeOffset CreatedAt { get; init; }


    /// <summary>Whether the resource is being deleted.</summary>
    public bool IsTerminating { get; init; }
}
