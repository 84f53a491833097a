using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Contracts.Clusters;

namespace ZenvoMex.Application.Clusters;

/// <summary>Signs into an Azure-backed cluster once, through the Azure CLI.
///
/// The login shows what sign-in always shows, and the CLI refuses to write the
/// cache a command-line login reads — which would otherwise have to be asked
/// once per command, once per connection and once per timer tick. Nothing is
/// written to the kubeconfig, so nothing can go wrong about it: the cluster is
/// still the one that was chosen and the file is untouched.
///
/// Signing in does not decide anything. The caller connects afterwards and
/// tests the result the way it tests anything else.</summary>
public sealed record SignInToAzure : ICommand<AzureSignInResult>
{
    /// <summary>The context as the Contexts tab names it.</summary>
    public required string Context { get; init; }
}

/// <summary>
/// Reads the context's Azure CLI sign-in details, then runs the CLI login. The outcome only
/// reports; connecting is left to the caller.
/// </summary>
internal sealed class SignInToAzureHandler : ICommandHandler<SignInToAzure, AzureSignInResult>
{
    private IKubeconfig kubeconfig;
    private IAzureCli azure;

    public SignInToAzureHandler(IKubeconfig kubeconfig, IAzureCli azure)
    {
        this.kubeconfig = kubeconfig;
        this.azure = azure;
    }

    public async Task<AzureSignInResult> HandleAsync(
        SignInToAzure command,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // An unreadable file is the filed reason, and naming its tenant asks
        // the server and changes nothing — both things a dry run refuses to do.
        // Asking once at the top keeps one verdict about which cluster this is.
        var signIn = await kubeconfig.AzureCliSignInAsync(command.Context, cancellationToken);
        // A null answer means the context gives no Azure CLI sign-in. It is refused without error
        // text, and the CLI is never started.
        if (signIn is null)
        {
            return AzureSignInResult.Refused(null);
        }

        var login = await azure.SignInAsync(signIn, cancellationToken);

        // Only SignedIn and Cancelled map directly. Every other outcome, including any added
        // later, becomes a refusal carrying the CLI's error.
        return login.Outcome switch
        {
            AzureSignInOutcome.SignedIn => AzureSignInResult.SignedIn,
            AzureSignInOutcome.Cancelled => AzureSignInResult.Cancelled,
            _ => AzureSignInResult.Refused(login.Error),
        };
    }
}
