using ZenvoMex.Domain.Clusters;

namespace ZenvoMex.Application.Clusters;

/// <summary>Reads kubeconfig files into the declared contexts (`contexts.md`)</summary>
/// <remarks>
/// Reading only. Which path to load is the shell's decision: the platform default, a contexts file, the settings of the last session, then the `KUBECONFIG` environment variable - in that order, the first that exists (`paths.md`).
/// </remarks>
public interface IKubeconfig
{
    /// <summary>Reads the operator's kubeconfig into the contexts it declares</summary>
    /// <remarks>
    /// Never throws on a file that is not there (`errors.md` "Kubeconfig") - a missing or out-of-reach file is a reading empty and naming the specific failure, not a fault bubbled to the shell.
    /// </remarks>
    /// <param name="cancellationToken">Whether to stop reading</param>
    /// <returns>What the file yields - empty when the file is missing, unreadable, unparsable or yields no contexts, and naming the first thing that was wrong</returns>
    Task<KubeconfigReading> ReadAsync(CancellationToken cancellationToken);

    /// <summary>Asks Azure CLI how to sign in the way the context's declaration says</summary>
    /// <remarks>
    /// The plugin's own answer, not a reading of either file: what a `kubelogin get-token` resolves the declaration to is decided by the plugin's version (`integrations.md` "Obtaining credentials"), and the desktop does not reproduce that decision.
    ///
    /// Never throws - the declaration naming no identity under a mode that needs one, the CLI not being there and a reply that is not one are all one answer: said in full, at the place that has to know.
    /// </remarks>
    /// <param name="context">The context the declaration is read from</param>
    /// <param name="cancellationToken">Whether to stop waiting</param>
    /// <returns>What the CLI said</returns>
    Task<AzureCliSignIn> AzureCliSignInAsync(string context, CancellationToken cancellationToken);

    /// <summary>The paths the `KUBECONFIG` environment variable names, in order</summary>
    /// <remarks>
    /// The path list is handed on unchanged (`paths.md` "The environment variable").
    /// </remarks>
    IReadOnlyList<string> EnvironmentPaths();

    /// <summary>Asks about a path without reading the file - an input check, for where a file is called for before it is wanted</summary>
    bool Exists(string path);
}
