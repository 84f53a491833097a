using System.Diagnostics.CodeAnalysis;

namespace ZenvoMex.Domain.Clusters;

/// <summary>The work the cluster connection is for: one context, read from the kubeconfig the person pointed at.</summary>
public sealed record ClusterContext
{
    /// <summary>The name by which the context is switched to: what the list shows and what is written back.</summary>
    public required string Name { get; init; }
    /// <summary>The cluster the context points at: where `kubectl` speaks.</summary>
    public required string Cluster { get; init; }
    /// <summary>The address of that cluster, declared in the kubeconfig — know it without speaking to the cluster.</summary>
    public string? Server { get; init; }
    /// <summary>The user the context speaks as: whose credential `kubectl` will fetch, and so whether that may happen unasked.</summary>
    public required string User { get; init; }
    /// <summary>The namespace the work stays in, where the context names one — an operation may still name another.</summary>
    public string? Namespace { get; init; }
    /// <summary>Whether this context is the one `kubectl` reads and writes by default.</summary>
    public bool IsCurrent { get; init; }
    /// <summary>Why the context will not reach a cluster, where the kubeconfig does not declare both it names.</summary>
    public MissingReference? Missing { get; init; }
    /// <summary>Whether the context names a cluster or a user the kubeconfig does not declare.</summary>
    public bool IsIncomplete => Missing is not null;

    /// <summary>The initials the context is marked with, taken from its name.</summary>
    public string Initials => ClusterIdentity.InitialsOf(Name);

    /// <summary>The colour the context is marked with, taken from its name.</summary>
    public IdentityColour Colour => ClusterIdentity.ColourOf(Name);
}
