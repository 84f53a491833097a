using System.Diagnostics.CodeAnalysis;

namespace ZenvoMex.Domain.Clusters;

/// <summary>What a cluster is missing, where the kubeconfig it comes from does not declare it.</summary>
public sealed record MissingReference
{
    /// <summary>What is missing.</summary>
    public required MissingReferenceKind Kind { get; init; }
    /// <summary>The name the context refers to.</summary>
    public required string Name { get; init; }
}
