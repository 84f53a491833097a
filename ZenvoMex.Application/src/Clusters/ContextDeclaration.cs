using ZenvoMex.Domain.Clusters;

namespace ZenvoMex.Application.Clusters;

/// <summary>
/// One context as it is declared in a kubeconfig, and the kubeconfig file it lives in.
/// </summary>
public sealed record ContextDeclaration
{
    public required ContextEdit Context { get; init; }

    /// <summary>
    /// The kubeconfig file in which Context is declared.
    /// </summary>
    public required KubeconfigDeclarations File { get; init; }
}
