using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Contracts.Clusters;

namespace ZenvoMex.Application.Clusters;

/// <summary>
/// Answers the kubeconfig files from where the environment places them and from the
/// paths given, and never from a file's own settings.
/// </summary>
internal sealed class DescribeKubeconfigFilesHandler(IKubeconfig kubeconfig)
    : IQueryHandler<DescribeKubeconfigFiles, KubeconfigFileList>
{
    public Task<KubeconfigFileList> HandleAsync(DescribeKubeconfigFiles query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // Existence checks are synchronous file-system calls, so they run off the caller's thread;
        // the token only stops the work before it starts.
        return Task.Run(() => new KubeconfigFileList
        {
            Environment = [.. kubeconfig.EnvironmentPaths().Select(Described)],
            Chosen = [.. query.Files.Select(Described)],

        }, cancellationToken);
    }

    /// <summary>
    /// A missing file is still listed, with Found false, and is never read.
    /// </summary>
    private KubeconfigFile Described(string path) => new()
    {
        Path = path,
        Found = kubeconfig.Exists(path),
    };
}
