using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Clusters;

namespace ZenvoMex.Application.Clusters;

/// <summary>
/// The kubeconfig files that make up the kubeconfig a path to a cluster is written to.
/// </summary>
/// <remarks>
/// The files are answered for by path, and never read for their settings.
/// </remarks>
public sealed record DescribeKubeconfigFiles : IQuery<KubeconfigFileList>
{
    /// <summary>
    /// The files chosen for a path to a cluster to be written to, in the order given.
    /// </summary>
    public required IReadOnlyList<string> Files { get; init; }
}
