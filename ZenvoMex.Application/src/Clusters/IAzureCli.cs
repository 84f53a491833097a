using ZenvoMex.Domain.Clusters;

namespace ZenvoMex.Application.Clusters;

/// <summary>
/// Runs the Azure CLI the kubeconfig declares (`integrations.md` "Azure Kubernetes Service").
///
/// A port rather than the process itself: the shell, the client's login and the executable's path are one invocation with arguments - the same shape Helm and `kubectl kustomize` have (`containers.md`), which is what lets a test answer for them.
/// </summary>
public interface IAzureCli
{
    /// <summary>Whether the CLI's tokens have run out</summary>
    /// <remarks>
    /// Asks for the account rather than for a token: a token's own expiry is not what `kubectl` keys on (`tokenExpirationTimestamp` in the plugin's reply), and a stale cached token is exactly what makes the result of the call not known in advance (`integrations.md` "Obtaining credentials").
    ///
    /// Never throws - the CLI missing, the shell failing and a declaration too thin to run are all no.
    /// </remarks>
    /// <param name="signIn">The mode, the subscription and the directory the account is found under</param>
    /// <param name="cancellationToken">Whether to stop waiting</param>
    /// <returns>Whether opening the context should bring the client's login first</returns>
    Task<bool> NeedsSignInAsync(AzureCliSignIn signIn, CancellationToken cancellationToken);

    /// <summary>Signs the client in through the CLI's own login, and fetches the account the tokens are filed under</summary>
    /// <param name="signIn">The mode, the subscription and the directory</param>
    /// <param name="cancellationToken">Whether to stop waiting - the client is asked to approve the sign-in, so the call waits as long as it takes</param>
    /// <returns>What the login produced</returns>
    Task<AzureCliLogin> SignInAsync(AzureCliSignIn signIn, CancellationToken cancellationToken);
}
