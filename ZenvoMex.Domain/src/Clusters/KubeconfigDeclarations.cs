using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ZenvoMex.Domain.Clusters;

/// <summary>What a kubeconfig declares of itself: its file, and the names it files things under.</summary>
public sealed record KubeconfigDeclarations
{
    /// <summary>The kubeconfig the declarations were read out of.</summary>
    public required string Path { get; init; }
    /// <summary>The contexts it declares, in the order of the header.</summary>
    public required IReadOnlyList<string> Contexts { get; init; }
    /// <summary>The clusters it declares, in the order of the header.</summary>
    public required IReadOnlyList<string> Clusters { get; init; }
    /// <summary>The users it declares, in the order of the header.</summary>
    public required IReadOnlyList<string> Users { get; init; }
}
